/*
 * Builds the main editor view model on the generic EditorVM base and adds project, explorer and
 * testing aspects, each exposed through both IMainEditor interfaces. The constructor uses Bind
 * calls to link named properties on one aspect to setters on another, so commands, workspace,
 * codes, current project, test commands and messages reach the aspects that use them. NewCode
 * gathers new-code commands from registered languages and templates and passes them to the prompts
 * aspect. Open restores tray and visibility choices before the base opens the workspace, and Close
 * writes them back before the base closes it.
 */
using System.Linq;
using System.Threading.Tasks;
using Rhino.Runtime;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Preferences;
using Rhino.Runtime.Code.Storage;
using Rhino.Runtime.Code.Testing;
using Rhino.UI;
using Rhino.UI.Controls;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.Models;
using RhinoCodeEditor.UI;
using EditorButton = RhinoCodeEditor.Commands.EditorButton;
using EditorToggle = RhinoCodeEditor.Commands.EditorToggle;

namespace RhinoCodeEditor.Aspects;

public class MainEditorVM
: EditorVM<MainCommandsVM, MainActionsVM, MainCodesVM, MainMenuBarVM, MainPromptsVM,
  MainSearchVM, MainTemplatesVM, MainExamplesVM>, IMainEditor
{
  /// <summary>
  /// These aspects are created once in the constructor, alongside the ones the generic base makes
  /// through the Create overrides below.
  /// </summary>
  protected readonly MainProjectsVM m_projects;
  protected readonly MainExplorerVM m_explorer;
  protected readonly MainTestingVM m_testing;

  IMainCommands IMainEditor.Commands => m_commands;
  IMainExamples IMainEditor.Examples => m_examples;

  /// <summary>
  /// The runtime interface and the local interface both return the same field, so callers through
  /// either see one instance.
  /// </summary>
  IProjectsAspect Rhino.Runtime.Code.Editor.IMainEditor.Projects => m_projects;
  IMainProjects IMainEditor.Projects => m_projects;

  public MainProjectsVM Projects => m_projects;

  IExplorerAspect Rhino.Runtime.Code.Editor.IMainEditor.Explorer => m_explorer;
  IMainExplorer IMainEditor.Explorer => m_explorer;

  public MainExplorerVM Explorer => m_explorer;

  ITestingAspect Rhino.Runtime.Code.Editor.IMainEditor.Testing => m_testing;
  IMainTesting IMainEditor.Testing => m_testing;

  public MainTestingVM Testing => m_testing;

  public override BrowserTray CurrentBrowser
  {
    get => m_browser;
    set
    {
      // For now, don't allow switching to the project browser when there's no project
      if (value == BrowserTray.Project && !m_projects.HasProject) return;
      // Reassigning the current tray returns here, so OnCurrentBrowserChanged fires only when the
      // value actually changes.
      if (m_browser == value) return;
      m_browser = value;
      OnCurrentBrowserChanged();
    }
  }

  public MainEditorVM(ThemeRegistry themes, LaunchOptions options) : base(options)
  {
    // These are created before any Bind call because the setters below write into them.
    m_projects = new MainProjectsVM();
    m_explorer = new MainExplorerVM();
    m_testing = new MainTestingVM();
    Bind<IMainCommands>(c => m_menus.Commands = c, this, "Commands");
    Bind<Workspace>(w => m_projects.Workspace = w, this, "Workspace");
    
    // The project aspect receives the codes list held by the codes aspect, as named by its
    // CodesList property.
    Bind<IListAspect<Code>>(codes => m_projects.Codes = codes, m_codes, nameof(CodesAspect<CodeItem, ICodeItemEx>.CodesList));
    // When the current project becomes a non-null item, the browser switches to the Project tray
    // and is shown. The setter above still ignores Project if m_projects.HasProject is false at
    // that moment. All codes are diagnosed again whether the project is null or not.
    Bind<IProjectItem>(p =>
    {
      if (p != null)
      {
        CurrentBrowser = BrowserTray.Project;
        if(!ShowBrowser) ShowBrowser = true;
      }
      
      m_codes.DiagnoseAll();
    }, m_projects, "Current");

    // The examples aspect gets its directory and download commands from the matching properties of
    // the commands aspect.
    Bind<ICommand>(c => m_examples.ChangeDirectoryCommand = c, m_commands, nameof(IMainCommands.ExamplesChangeDirectoryCommand));
    Bind<ICommand>(c => m_examples.ClearDirectoryCommand = c, m_commands, nameof(IMainCommands.ExamplesClearDirectoryCommand));
    Bind<ICommand>(c => m_examples.GetExamplesCommand = c, m_commands, nameof(IMainCommands.ExamplesDownloadCommand));

    // Every testing command comes from the IMainCommands property of the same name, so the testing
    // aspect holds none of its own.
    Bind<ICommand>(c => m_testing.ChangeDirectoryCommand = c, m_commands, nameof(IMainCommands.TestsChangeDirectoryCommand));
    Bind<ICommand>(c => m_testing.ReloadCommand = c, m_commands, nameof(IMainCommands.TestsReloadCommand));
    Bind<ICommand>(c => m_testing.RunOrCancelCommand = c, m_commands, nameof(IMainCommands.TestsRunOrCancelCommand));
    Bind<ICommand>(c => m_testing.RunCommand = c, m_commands, nameof(IMainCommands.TestsRunCommand));
    Bind<ICommand>(c => m_testing.RunOneSelectedCommand = c, m_commands, nameof(IMainCommands.TestsRunOneSelectedCommand));
    Bind<ICommand>(c => m_testing.RunManySelectedCommand = c, m_commands, nameof(IMainCommands.TestsRunManySelectedCommand));
    Bind<ICommand>(c => m_testing.CancelRunCommand = c, m_commands, nameof(IMainCommands.TestsCancelRunCommand));
    Bind<ICommand>(c => m_testing.ClearSearchCommand = c, m_commands, nameof(IMainCommands.TestsClearSearchCommand));
    Bind<ICommand>(c => m_testing.ClearResultsCommand = c, m_commands, nameof(IMainCommands.TestsClearResultsCommand));
    Bind<ICommand>(c => m_testing.ClearDirectoryCommand = c, m_commands, nameof(IMainCommands.TestsClearDirectoryCommand));
    Bind<ICommand>(c => m_testing.TestOpenItemCommand = c, m_commands, nameof(IMainCommands.TestsOpenItemCommand));
    
    // The code selected in the testing aspect becomes the preview code of the codes aspect.
    Bind<ICode>(c => m_codes.Preview = c, m_testing, nameof(ITestingAspect.SelectedCode));
        
    // The testing aspect writes to the message stack owned by the prompts aspect.
    Bind<MessageStack>(ms => m_testing.EditorMessages = ms, m_prompts, "Messages");

    // Defaults are set after the bindings. Explorer is chosen because Project is refused while
    // there is no project.
    CurrentBrowser = BrowserTray.Explorer;
    CurrentConsole = ConsoleTray.Terminal;
    m_commands.BindCommandsAsync();
    ThemeRegistry = themes;
  }

  /// <summary>
  /// The result completes when the prompt finishes. The candidates are executable languages that
  /// have a text editor, script templates with empty text, and all templates labelled with the
  /// templates Title.
  /// </summary>
  public Task NewCode(AddOptions addOptions, bool afterCurrent)
  {
    // A direct cast, so it throws InvalidCastException if _rce is not an RCE.
    var rce = (RCE) _rce;
    var processLanguageCommands = RhinoCode.Languages.QueryRegisteredExecutableWithTextEditor()
      .Select(l =>
      {
        // The icon falls back to an empty string when there is no Theme.
        var c = new CodeNewOfLanguageCommand(
          Theme?.GetIconId(l.Id) ?? string.Empty, l.Id, addOptions, afterCurrent);
        c.Bind(this);
        return c;
      });
    
    var templatesLanguageCommands = rce.Browser.Templates.ScriptTemplates
      .Select(t =>
      {
        // Templates for LanguageSpec.Any map to null, and OfType below drops them. For example,
        // three templates with one Any yield two commands.
        if (t.LanguageSpec == LanguageSpec.Any) return default;
        var icon = Theme?.GetIconId(t.LanguageSpec) ?? string.Empty;
        var text = string.Empty;
        var tip = GetTemplateDescription(t);
        var c = new CodeNewOfTemplateCommand(icon, t, text, tip, addOptions, afterCurrent);
        c.Bind(this);
        return c;
      })
      .OfType<IEditorLanguageCommand>();
    
    var templatesAnyCommands = rce.Browser.Templates.QueryTemplates()
      .Select(t =>
      {
        if (t.LanguageSpec == LanguageSpec.Any) return default;
        var icon = Theme?.GetIconId(t.LanguageSpec) ?? string.Empty;
        var text = rce.Browser.Templates.Title;
        var tip = GetTemplateDescription(t);
        var c = new CodeNewOfTemplateCommand(icon, t, text, tip, addOptions, afterCurrent);
        c.Bind(this);
        return c;
      })
      .OfType<IEditorLanguageCommand>();

    // The whole chain is deferred LINQ, so the commands and their Bind calls are built only when
    // the sequence is enumerated. The merged list is ordered descending by LanguageSpecComparer.
    var commands = processLanguageCommands
      .Concat(templatesLanguageCommands)
      .Concat(templatesAnyCommands)
      .OrderByDescending(i => i.LanguageSpec, new LanguageSpecComparer());

    return m_prompts.PromptPickCommandAsync(commands);
  }

  public override void Open(Workspace workspace)
  {
    // An open project forces the Project tray; otherwise the tray saved in the workspace state is
    // used.
    CurrentBrowser = m_projects.HasProject ? BrowserTray.Project : workspace.State.BrowserTray;
    ShowBrowser = workspace.Options.ShowBrowser ?? false;
    CurrentConsole = workspace.State.ConsoleTray;
    // The console is shown only when the option is true and codes exist. For example, an option of
    // true with no codes keeps it hidden.
    ShowConsole = (workspace.Options.ShowConsole ?? false) && m_codes.HasCodes;
    
    base.Open(workspace);
  }

  public override void Close()
  {
    if (HasWorkspace)
    {
      // State is saved only while a workspace is open. ExamplesFolder is null when
      // HasRhinoExamples is true, otherwise the library Base, which may itself be null.
      m_workspace.State.BrowserTray = CurrentBrowser;
      m_workspace.State.ConsoleTray = CurrentConsole;
      m_workspace.State.ExamplesFolder = m_examples.HasRhinoExamples ? null : m_examples.Library?.Base;
      m_workspace.State.TestsFolder = m_testing.Library?.Base;
    }

    base.Close();
  }

  /// <summary>
  /// Only the commands aspect receives the editor; the other factories take no arguments.
  /// </summary>
  protected override MainCommandsVM CreateCommands() => new(this);

  protected override MainActionsVM CreateActions() => new();
  protected override MainCodesVM CreateCodes() => new();
  protected override MainMenuBarVM CreateMenuBar() => new();
  protected override MainPromptsVM CreatePrompts() => new();
  protected override MainSearchVM CreateSearch() => new();
  protected override MainTemplatesVM CreateTemplates() => new();
  protected override MainExamplesVM CreateExamples() => new();

  /// <summary>
  /// When a registered language matches the template's spec, its name with its major version goes
  /// into string 631. Otherwise the raw LanguageSpec is shown through string 632.
  /// </summary>
  protected virtual string GetTemplateDescription(Template template)
  {
    var registered = RhinoCode.Languages.QueryRegistered().QueryLatest(template.LanguageSpec);
    if (registered is not null)
    {
      var name = registered.Id.GetNameWithMajor();
      return string.Format(Localization.LocalizeString("Create new {0} script from template", 631), name);
    }

    return string.Format(Localization.LocalizeString("Create new script from template ({0})", 632),
      template.LanguageSpec);
  }
}
