/*
 * Main editor view model that extends the shared editor view model with recents, projects,
 * publisher, explorer and tests aspects. Its constructor uses Bind calls to pass settings from the
 * general options and commands from the command aspect down into the child aspects. Project,
 * library and testing state flows back up to decide which browser tray is shown and whether a
 * hidden tray should flag background activity. A drop is first tried as an item dragged from one
 * of the browser trays, then as URIs: a URI opens as a project when a project server can read it,
 * and as a code entry otherwise. Read and Write persist the tray layout and bounds under a
 * "layout" section followed by one section per aspect, and Dispose releases the five aspects this
 * class adds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.UI;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Languages;
using Rhino.Runtime.Code.Projects;
using Rhino.Runtime.Code.Storage;
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Registry;
using Rhino.Runtime.Code.Serialization;
using RhinoCode = Rhino.Runtime.Code.RhinoCode;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// The type parameters pin each aspect to its Main or Editor interface; the shared ones go to the
  /// base class, and this class keeps the five it adds in the fields below.
  /// </summary>
  public abstract class MainEditorVM<TCommands, TLanguages, TActions, TOptions, TRecents, TPublisher, TCodes, TMenuBar, TPrompts, TProjects, TExplorer, TSearch, TTemplates, TExamples, TTests, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard> : EditorVM<TCommands, TLanguages, TActions, TOptions, TCodes, TMenuBar, TPrompts, TSearch, TTemplates, TExamples, THelp, TTerminal, TProblems, TBreakpoints, TVariables, TWatches, TCallStack, THelpCard>, IMainEditor
    where TCommands : IMainCommands
    where TLanguages : IMainLanguages
    where TActions : IEditorActions
    where TOptions : IMainOptions
    where TRecents : IMainRecents
    where TPublisher : IMainPublisher
    where TCodes : IMainCodes
    where TMenuBar : IMainMenuBar
    where TPrompts : IEditorPrompts
    where TProjects : IMainProjects
    where TExplorer : IMainExplorer
    where TSearch : IEditorSearch
    where TTemplates : IMainTemplates
    where TExamples : IMainExamples
    where TTests : IMainTests
    where THelp : IEditorHelp
    where TTerminal : IEditorTerminal
    where TProblems : IEditorProblems
    where TBreakpoints : IEditorBreakpoints
    where TVariables : IEditorVariables
    where TWatches : IEditorWatch
    where TCallStack : IEditorCallStack
    where THelpCard : IEditorHelpCard
  {

    /// <summary>
    /// Aspects added on top of the base editor: each is set once in the constructor, handed to
    /// other aspects by the bindings there, and disposed in Dispose.
    /// </summary>
    protected readonly IMainRecents m_recents;
    protected readonly IMainProjects m_projects;
    protected readonly IMainPublisher m_publisher;
    protected readonly IMainExplorer m_explorer;
    protected readonly IMainTests m_tests;

    /// <summary>
    /// Re-exposes the base class fields under their Main interfaces; the casts rely on the generic
    /// constraints requiring those interfaces.
    /// </summary>
    IMainCommands IMainEditor.Commands => (IMainCommands)m_commands;
    IMainLanguages IMainEditor.Languages => (IMainLanguages)m_languages;
    IMainOptions IMainEditor.Options => (IMainOptions)m_options;
    IMainCodes IMainEditor.Codes => (IMainCodes)m_codes;
    IMainTemplates IMainEditor.Templates => (IMainTemplates)m_templates;
    IMainExamples IMainEditor.Examples => (IMainExamples)m_examples;
    /// <summary>
    /// Each added aspect is exposed twice: through the platform IMainEditor interface as its base
    /// aspect type, and publicly as its Main type, which the constructor binds by name.
    /// </summary>
    IRecentsAspect Rhino.Runtime.Code.Editor.IMainEditor.Recents => m_recents;
    public IMainRecents Recents => m_recents;
    IProjectsAspect Rhino.Runtime.Code.Editor.IMainEditor.Projects => m_projects;
    public IMainProjects Projects => m_projects;
    IPublisherAspect Rhino.Runtime.Code.Editor.IMainEditor.Publisher => m_publisher;
    public IMainPublisher Publisher => m_publisher;
    IExplorerAspect Rhino.Runtime.Code.Editor.IMainEditor.Explorer => m_explorer;
    public IMainExplorer Explorer => m_explorer;
    ITestsAspect Rhino.Runtime.Code.Editor.IMainEditor.Tests => m_tests;
    public IMainTests Tests => m_tests;

    /// <summary>
    /// Message text pushed with m_errId when opening a drop throws.
    /// </summary>
    protected string m_dropErrorMsg;
    protected LanguageSpec m_specOverride;

    /// <summary>
    /// Localized status strings for the upside-down state of the languages aspect; the error text
    /// carries a {0} format placeholder.
    /// </summary>
    public string UpsideDownReadyMessage { get; protected set; } = Localization.LocalizeString("Ready", 184);
    public string UpsideDownErrorMessage { get; protected set; } = Localization.LocalizeString("Failed Initializing {0}", 185);
    public string UpsideDownInspectMessage { get; protected set; } = Localization.LocalizeString("Inspect Error Message", 186);

    public override BrowserTray CurrentBrowser
    {
      get => m_browser;
      set
      {
        // The Project tray can only be selected while the projects aspect has a library; otherwise
        // the request is dropped silently and the current tray stays in place.
        if (value is BrowserTray.Project && !m_projects.HasLibrary)
          return;

        // Skipping equal values avoids re-running the change handler and its background checks.
        if (m_browser == value)
          return;

        m_browser = value;

        // The override below re-evaluates all four background-activity flags against the new tray.
        OnCurrentBrowserChanged();
      }
    }

    /// <summary>
    /// Each flag is true while its tray is not the current one but its aspect is busy; the Check
    /// methods below are the only places that set them.
    /// </summary>
    public bool IsBrowsingExplorerInBackground { get; protected set; }
    public bool IsBrowsingTemplatesInBackground { get; protected set; }
    public bool IsBrowsingExamplesInBackground { get; protected set; }
    public bool IsTestingInBackground { get; protected set; }

    public MainEditorVM(LaunchConfigs configs, TLanguages languages, TActions actions, TOptions options, TRecents recents, TPublisher publisher, TCodes codes, TMenuBar menus, TPrompts prompts, TProjects projects, TExplorer explorer, TSearch search, TTemplates templates, TExamples examples, TTests tests, THelp help, TTerminal terminal, TProblems problems, TBreakpoints breakpoints, TVariables variables, TWatches watches, TCallStack callstack, THelpCard helpCard) : base(configs, languages, actions, options, codes, menus, prompts, search, templates, examples, help, terminal, problems, breakpoints, variables, watches, callstack, helpCard)
    {
      m_recents = recents;
      m_projects = projects;
      m_publisher = publisher;
      m_explorer = explorer;
      m_tests = tests;

      // Bind links the setter to the named property of the source, here keeping the codes aspect
      // in step with the general option for recording undo on execute.
      Bind<bool>(v => m_codes.RecordUndoOnExecute = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.RecordUndoOnExecute));

      // Pass data along to child considerations.
      Bind<bool>(v => m_codes.WatchStorage = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.WatchFiles));
      Bind<bool>(v => m_codes.PromptExpiredStorage = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.PromptExpired));
      // Binding this object's own Projects, Recents and Tests properties hands the added aspects
      // to the codes aspect.
      Bind<IMainProjects>(a => m_codes.Projects = a, this, nameof(Projects));
      Bind<IMainRecents>(a => m_codes.Recents = a, this, nameof(Recents));
      Bind<IMainTests>(a => m_codes.Tests = a, this, nameof(Tests));
      // Menus receive the command aspect through this object's Commands property.
      Bind<IMainCommands>(c => m_menus.Commands = c, this, nameof(Commands));

      // ---> Project
      // Pass down any settings changes.
      Bind<bool>(v => m_projects.ShowPanelTipDots = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.ShowTipDots));
      // The projects panel's Enabled (a lock, as the panel binds it inverted) follows IsRunning,
      // so the panel is disabled while code is running.
      Bind<bool>(v => m_projects.Enabled = v, m_codes, nameof(m_codes.IsRunning));
      // The library-watching and expired-prompt options reach projects here and, further down,
      // explorer, templates, examples and tests.
      Bind<bool>(v => m_projects.WatchLibrary = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.WatchLibraries));
      Bind<bool>(v => m_projects.PromptExpiredStorage = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.PromptExpired));

      // Pass down the binding to child considerations.
      Bind<IMainCommands>(c => m_projects.Commands = c, this, nameof(Commands));
      Bind<IMainLanguages>(a => m_projects.Languages = a, this, nameof(Languages));
      Bind<IEditorPrompts>(a => m_projects.Prompts = a, this, nameof(Prompts));
      Bind<IMainRecents>(a => m_projects.Recents = a, this, nameof(Recents));
      // The projects panel receives the codes list from the codes aspect and its commands from the
      // command aspect.
      Bind<ICodesList>(b => m_projects.Codes = b, m_codes, nameof(m_codes.CodesList));
      Bind<ICommand>(c => m_projects.OpenErrorsCommand = c, m_commands, nameof(m_commands.OpenErrorsCommand));
      Bind<IToggleCommand>(c => m_projects.ToggleRenderIconsCommand = c, m_commands, nameof(m_commands.ProjectToggleRenderIconsCommand));
      Bind<ICommand>(c => m_projects.EditCommand = c, m_commands, nameof(m_commands.ProjectEditCommand));
      Bind<ICommand>(c => m_projects.SaveCommand = c, m_commands, nameof(m_commands.ProjectSaveCommand));
      Bind<IOneCommand<Window, IProjectItem>>(c => m_projects.ModifyOneCommand = c, m_commands, nameof(m_commands.ProjectModifyOneCommand));
      Bind<IOneCommand<IProjectItem>>(c => m_projects.BrowseOneCommand = c, m_commands, nameof(m_commands.ProjectBrowseOneCommand));
      Bind<IOneCommand<IProjectItem>>(c => m_projects.RevealOneCommand = c, m_commands, nameof(m_commands.ProjectRevealOneCommand));
      Bind<IOneCommand<IProjectItem>>(c => m_projects.RemoveOneCommand = c, m_commands, nameof(m_commands.ProjectRemoveOneCommand));
      Bind<ICommand>(c => m_projects.AddCodeCommand = c, m_commands, nameof(m_commands.ProjectAddCodeCommand));
      Bind<ICommand>(c => m_projects.OpenSelectedCommand = c, m_commands, nameof(m_commands.ProjectOpenSelectedCommand));
      Bind<ICommand>(c => m_projects.ClearSearchCommand = c, m_commands, nameof(m_commands.ProjectClearSearchCommand));

      // Watch for the project changes so we can open the tray if we have a saved project.
      Bind<IProject>(p => OnProjectChanged(p), m_projects, nameof(m_projects.Current));
      // ---> Project

      // ---> Publisher
      // Pass down any settings changes.
      Bind<bool>(v => m_publisher.ShowTipDots = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.ShowTipDots));
      // ---> Publisher

      // ---> Explorer
      // Pass down any settings changes.
      Bind<bool>(v => m_explorer.WatchLibrary = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.WatchLibraries));
      Bind<bool>(v => m_explorer.ShowPanelTipDots = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.ShowTipDots));

      // Pass down the binding to child considerations.
      Bind<IMainCommands>(c => m_explorer.Commands = c, this, nameof(Commands));
      Bind<ICommand>(c => m_explorer.ChangeDirectoryCommand = c, m_commands, nameof(m_commands.ExplorerChangeDirectoryCommand));
      Bind<ICommand>(c => m_explorer.ClearDirectoryCommand = c, m_commands, nameof(m_commands.ExplorerClearDirectoryCommand));
      // The same OpenErrorsCommand property feeds projects, explorer, templates, examples and
      // tests.
      Bind<ICommand>(c => m_explorer.OpenErrorsCommand = c, m_commands, nameof(m_commands.OpenErrorsCommand));
      Bind<ICommand>(c => m_explorer.OpenSelectedCommand = c, m_commands, nameof(m_commands.ExplorerOpenSelectedCommand));
      Bind<ICommand>(c => m_explorer.AddCodeCommand = c, m_commands, nameof(m_commands.ExplorerAddScriptCommand));
      Bind<IOneCommand<Window, ILibraryItem>>(c => m_explorer.RenameOneCommand = c, m_commands, nameof(m_commands.ExplorerRenameOneCommand));
      Bind<IOneCommand<Window, ILibraryItem>>(c => m_explorer.RemoveOneCommand = c, m_commands, nameof(m_commands.ExplorerRemoveOneCommand));
      Bind<ICommand>(c => m_explorer.ClearSearchCommand = c, m_commands, nameof(m_commands.ExplorerClearSearchCommand));
      Bind<IToggleCommand>(c => m_explorer.FilterCommand = c, m_commands, nameof(m_commands.ExplorerFilterCommand));
      Bind<ICommand>(c => m_explorer.ClearFilterCommand = c, m_commands, nameof(m_commands.ExplorerClearFilterCommand));

      // Watch for explorer library changes.
      Bind(CheckBrowsingExplorerInBackground, m_explorer, nameof(m_explorer.IsLibraryChanging));
      // ---> Explorer

      // ---> Search
      Bind<IToggleCommand>(c => m_search.ToggleActiveOnlyCommand = c, m_commands, nameof(m_commands.SearchToggleActiveOnlyCommand));
      // ---> Search

      // ---> Templates
      // Pass down any settings changes.
      Bind<bool>(v => m_templates.WatchLibrary = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.WatchLibraries));

      // Pass down the binding to child considerations.
      Bind<IMainCommands>(c => m_templates.Commands = c, this, nameof(Commands));
      Bind<ICommand>(c => m_templates.ChangeDirectoryCommand = c, m_commands, nameof(m_commands.TemplatesChangeDirectoryCommand));
      Bind<ICommand>(c => m_templates.ClearDirectoryCommand = c, m_commands, nameof(m_commands.TemplatesClearDirectoryCommand));
      Bind<ICommand>(c => m_templates.OpenErrorsCommand = c, m_commands, nameof(m_commands.OpenErrorsCommand));
      Bind<ICommand>(c => m_templates.OpenSelectedCommand = c, m_commands, nameof(m_commands.TemplatesOpenSelectedCommand));
      // Templates get a second open command, OpenSelectedTemplateCommand, next to the plain
      // OpenSelectedCommand.
      Bind<ICommand>(c => m_templates.OpenSelectedTemplateCommand = c, m_commands, nameof(m_commands.TemplatesOpenSelectedTemplateCommand));
      Bind<ICommand>(c => m_templates.AddCodeCommand = c, m_commands, nameof(m_commands.TemplatesAddScriptCommand));
      Bind<IOneCommand<Window, ILibraryItem>>(c => m_templates.RenameOneCommand = c, m_commands, nameof(m_commands.TemplatesRenameOneCommand));
      Bind<IOneCommand<Window, ILibraryItem>>(c => m_templates.RemoveOneCommand = c, m_commands, nameof(m_commands.TemplatesRemoveOneCommand));
      // Watch for templates library changes.
      Bind(CheckBrowsingTemplatesInBackground, m_templates, nameof(m_templates.IsLibraryChanging));
      // ---> Templates

      // ---> Examples
      // Pass down any settings changes.
      Bind<bool>(v => m_examples.WatchLibrary = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.WatchLibraries));

      // Pass down the binding to child considerations.
      Bind<IMainCommands>(c => m_examples.Commands = c, this, nameof(Commands));
      Bind<ICommand>(c => m_examples.ChangeDirectoryCommand = c, m_commands, nameof(m_commands.ExamplesChangeDirectoryCommand));
      Bind<ICommand>(c => m_examples.ClearDirectoryCommand = c, m_commands, nameof(m_commands.ExamplesClearDirectoryCommand));
      Bind<ICommand>(c => m_examples.OpenErrorsCommand = c, m_commands, nameof(m_commands.OpenErrorsCommand));
      Bind<ICommand>(c => m_examples.OpenSelectedCommand = c, m_commands, nameof(m_commands.ExamplesOpenSelectedCommand));
      // Only the examples aspect receives a download command.
      Bind<ICommand>(c => m_examples.DownloadExamplesCommand = c, m_commands, nameof(m_commands.ExamplesDownloadCommand));
      Bind<ICommand>(c => m_examples.AddCodeCommand = c, m_commands, nameof(m_commands.ExamplesAddScriptCommand));
      Bind<IOneCommand<Window, ILibraryItem>>(c => m_examples.RenameOneCommand = c, m_commands, nameof(m_commands.ExamplesRenameOneCommand));
      Bind<IOneCommand<Window, ILibraryItem>>(c => m_examples.RemoveOneCommand = c, m_commands, nameof(m_commands.ExamplesRemoveOneCommand));
      // Watch for examples library changes.
      Bind(CheckBrowsingExamplesInBackground, m_examples, nameof(m_examples.IsLibraryChanging));
      // ---> Examples

      // ---> Tests
      // Pass down any settings changes.
      Bind<bool>(v => m_tests.WatchLibrary = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.WatchLibraries));
      Bind<bool>(v => m_tests.ShowPanelTipDots = v, m_options.GeneralOptionsAspect, nameof(m_options.GeneralOptionsAspect.ShowTipDots));

      // Pass down the binding to child considerations.
      Bind<IMainCommands>(c => m_tests.Commands = c, this, nameof(Commands));
      Bind<ICommand>(c => m_tests.ChangeDirectoryCommand = c, m_commands, nameof(m_commands.TestsChangeDirectoryCommand));
      Bind<ICommand>(c => m_tests.ClearDirectoryCommand = c, m_commands, nameof(m_commands.TestsClearDirectoryCommand));
      Bind<ICommand>(c => m_tests.OpenErrorsCommand = c, m_commands, nameof(m_commands.OpenErrorsCommand));
      Bind<ICommand>(c => m_tests.OpenSelectedCommand = c, m_commands, nameof(m_commands.TestsOpenSelectedCommand));
      Bind<ICommand>(c => m_tests.AddCodeCommand = c, m_commands, nameof(m_commands.TestsAddCodeCommand));
      Bind<ICommand>(c => m_tests.ClearSearchCommand = c, m_commands, nameof(m_commands.TestsClearSearchCommand));
      Bind<IToggleCommand>(c => m_tests.FilterCommand = c, m_commands, nameof(m_commands.TestsFilterCommand));
      Bind<ICommand>(c => m_tests.ClearFilterCommand = c, m_commands, nameof(m_commands.TestsClearFilterCommand));
      Bind<IToggleCommand>(c => m_tests.ToggleFilterFailedCommand = c, m_commands, nameof(m_commands.TestsToggleFilterFailedCommand));
      Bind<ICommand>(c => m_tests.ReloadCommand = c, m_commands, nameof(m_commands.TestsReloadCommand));
      // The tests panel gets run, run-selected, cancel and clear-results commands, all taken from
      // the command aspect.
      Bind<ICommand>(c => m_tests.RunOrCancelCommand = c, m_commands, nameof(m_commands.TestsRunOrCancelCommand));
      Bind<ICommand>(c => m_tests.RunSelectedCommand = c, m_commands, nameof(m_commands.TestsRunSelectedCommand));
      Bind<ICommand>(c => m_tests.RunManySelectedCommand = c, m_commands, nameof(m_commands.TestsRunManySelectedCommand));
      Bind<ICommand>(c => m_tests.CancelRunCommand = c, m_commands, nameof(m_commands.TestsCancelRunCommand));
      Bind<ICommand>(c => m_tests.ClearResultsCommand = c, m_commands, nameof(m_commands.TestsClearResultsCommand));
      // Tests receive the languages aspect as IEditorLanguages through this object's Languages
      // property.
      Bind<IEditorLanguages>(e => m_tests.Languages = e, this, nameof(Languages));
      // Watch for testing status
      Bind(CheckTestingInBackground, m_tests, nameof(m_tests.Status));
      // ---> Tests

      // Watch for changes in the project preview.
      Bind<ICode>(c => m_codes.Preview = c, m_projects, nameof(m_projects.Preview));
      // Watch for changes in the explorer preview.
      Bind<ICode>(c => m_codes.Preview = c, m_explorer, nameof(m_explorer.Preview));
      // Watch for changes in the tests preview.
      Bind<ICode>(c => m_codes.Preview = c, m_tests, nameof(m_tests.Preview));

      // Watch for message stack changes so they are being pushed down.
      Bind<MessageStack>(ms => m_projects.Messages = ms, this, nameof(Messages));

      // Watch for upside down changes.
      Bind<bool>(v => m_commands.Locked = v, m_languages, nameof(m_languages.IsUpsideDown));
    }

    /// <summary>
    /// Runs the base key handling first. Then any non-modifier key dismisses the upside-down state
    /// unless the languages aspect is watching languages, and in that case handled is forced to
    /// true whatever the base reported.
    /// </summary>
    public override void KeysPressed(Keys keys, out bool handled)
    {
      base.KeysPressed(keys, out handled);

      // KeyMask strips modifier flags: Keys.Control | Keys.S masks to Keys.S and dismisses, while
      // Keys.Control alone masks to Keys.None and does not.
      var key = keys & Keys.KeyMask;

      if (key != Keys.None && m_languages.IsUpsideDown && !m_languages.IsWatchingLanguages)
      {
        m_languages.IsUpsideDown = false;
        handled = true;
      }
    }

    /// <summary>
    /// Sets the drag effect and, where the platform supports it, a description of what the drop
    /// will do; it opens nothing.
    /// </summary>
    public void UpdateDragArgs(DragEventArgs e)
    {
      // The effect is set before the support check, so the drop is accepted even where
      // descriptions are unavailable.
      e.Effects = DragEffects.Move;

      if (!e.SupportsDropDescription)
        return;

      if (e.Data.TryGetFirstUri(out var uri))
      {
        var name = uri.GetName();
        // A URI counts as a project when at least one registered project server can read it; only
        // the first URI is described, even if several are dragged.
        if (RhinoCode.ProjectServers.WhereReads(uri).Count > 0)
          e.SetDropDescription(string.Format(m_openProjectDropMessage, name), null);
        else
          e.SetDropDescription(string.Format(m_openDropMessage, name), null);
      }
      else
      {
        // Without any URI, the generic unknown-drop text is shown.
        e.SetDropDescription(m_unknownDropMessage, null);
      }
    }

    /// <summary>
    /// Opens dropped data at the default position: a tray-item drag wins, and URIs are tried only
    /// when no tray item was opened. Exceptions are logged and pushed as an error message instead
    /// of propagating to the awaiting caller.
    /// </summary>
    public async Task OpenDragArgs(DragEventArgs e)
    {
      try
      {
        if (TryOpenBrowserDrag(e.Data, null)) return;
        await TryOpenUriDrag(e.Data, null);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening from drag drop | {ex}");
        Messages.Push(new Message(m_errId, m_dropErrorMsg, MessageKind.Error));
      }
    }

    /// <summary>
    /// Same as the overload above, but opened code goes to the given index; the index is passed to
    /// both paths and written into the log text.
    /// </summary>
    public async Task OpenDragArgs(DragEventArgs e, int index)
    {
      try
      {
        if (TryOpenBrowserDrag(e.Data, index)) return;
        await TryOpenUriDrag(e.Data, index);
      }
      catch (Exception ex)
      {
        RhinoCode.Logger.Error($"Error opening from drag drop at {index} | {ex}");
        Messages.Push(new Message(m_errId, m_dropErrorMsg, MessageKind.Error));
      }
    }

    /// <summary>
    /// After the base handling, every background flag is re-checked, because switching to a tray
    /// must clear its flag and leaving a busy tray must set it.
    /// </summary>
    protected override void OnCurrentBrowserChanged()
    {
      base.OnCurrentBrowserChanged();

      CheckBrowsingExplorerInBackground();
      CheckBrowsingTemplatesInBackground();
      CheckBrowsingExamplesInBackground();
      CheckTestingInBackground();
    }

    /// <summary>
    /// Resolves a drag from a browser tray by its tray and item id, then runs the matching open
    /// command: the index overload when an index is given, the plain one otherwise. Returns true
    /// only when a command was found and executed. An unknown id, a wrong item type, a null command
    /// or an unlisted tray falls through to false, so the caller goes on to URIs.
    /// </summary>
    protected bool TryOpenBrowserDrag(DataObject data, int? index)
    {
      if (data.TryGetDrag(out var browser, out var guid))
      {
        switch (browser)
        {
          case BrowserTray.Project:
            // These nested ifs have no braces, and the else pairs with the index check: when
            // TryFind fails, neither command lookup runs.
            if (m_projects.TryFind(guid, out IProjectItem project))
              if (index.HasValue)
              {
                if (m_commands.GetProjectOpenOneCommand(project, index.Value) is ICommand c1)
                {
                  c1.Execute();
                  return true;
                }
              }
              else if (m_commands.GetProjectOpenOneCommand(project) is ICommand c2)
              {
                c2.Execute();
                return true;
              }
            break;

          case BrowserTray.Explorer:
            // Explorer, templates and examples find ILibraryItem values, so the item must also
            // match the tray-specific type before a command is looked up.
            if (m_explorer.TryFind(guid, out ILibraryItem libraryItem))
              if (libraryItem is IExplorerItem explorerItem)
                if (index.HasValue)
                {
                  if (m_commands.GetExplorerOpenOneCommand(explorerItem, index.Value) is ICommand c3)
                  {
                    c3.Execute();
                    return true;
                  }
                }
                else if (m_commands.GetExplorerOpenOneCommand(explorerItem) is ICommand c4)
                {
                  c4.Execute();
                  return true;
                }
            break;

          case BrowserTray.Templates:
            if (m_templates.TryFind(guid, out var template))
              if (template is ITemplateItem templateItem)
                if (index.HasValue)
                {
                  if (m_commands.GetTemplatesOpenOneCommand(templateItem, index.Value) is ICommand c5)
                  {
                    c5.Execute();
                    return true;
                  }
                }
                else if (m_commands.GetTemplatesOpenOneCommand(templateItem) is ICommand c6)
                {
                  c6.Execute();
                  return true;
                }
            break;

          case BrowserTray.Examples:
            if (m_examples.TryFind(guid, out var example))
              if (example is IExampleItem exampleItem)
                if (index.HasValue)
                {
                  if (m_commands.GetExamplesOpenOneCommand(exampleItem, index.Value) is ICommand c7)
                  {
                    c7.Execute();
                    return true;
                  }
                }
                else if (m_commands.GetExamplesOpenOneCommand(exampleItem) is ICommand c8)
                {
                  c8.Execute();
                  return true;
                }
            break;

          case BrowserTray.Tests:
            if (m_tests.TryFind(guid, out ITestItem test))
              if (index.HasValue)
              {
                if (m_commands.GetTestsOpenOneCommand(test, index.Value) is ICommand c9)
                {
                  c9.Execute();
                  return true;
                }
              }
              else if (m_commands.GetTestsOpenOneCommand(test) is ICommand c10)
              {
                c10.Execute();
                return true;
              }
            break;

        }
      }

      // Also reached when the data holds no browser drag at all.
      return false;
    }

    /// <summary>
    /// Each URI is handled in turn, and each open is awaited before the next. A URI that a project
    /// server can read opens as a project, ignoring index; otherwise a storage entry is inserted at
    /// index or appended, and every code URI gets the same index value. A null Uris collection is
    /// treated as empty.
    /// </summary>
    protected async Task TryOpenUriDrag(DataObject data, int? index)
    {
      foreach (var uri in data.Uris ?? Enumerable.Empty<Uri>())
      {
        if (RhinoCode.ProjectServers.WhereReads(uri).Count > 0)
          await m_projects.TryOpen(uri);
        else if (index.HasValue)
          await m_codes.TryInsert(index.Value, new StorageEntry(uri));
        else
          await m_codes.TryAdd(new StorageEntry(uri));
      }
    }

    /// <summary>
    /// Reacts to the projects aspect's current project. A project selects the Project tray and
    /// shows the browser; clearing it while the Project tray is shown falls back to Explorer, and
    /// any other selected tray is left alone.
    /// </summary>
    protected void OnProjectChanged(IProject p)
    {
      if (p != null)
      {
        // This goes through the setter, so it has no effect when the projects aspect has no
        // library, but the browser is still shown.
        CurrentBrowser = BrowserTray.Project;
        if (!ShowBrowser)
          ShowBrowser = true;
      }
      else if (CurrentBrowser == BrowserTray.Project)
      {
        CurrentBrowser = BrowserTray.Explorer;
      }
    }

    /// <summary>
    /// The flag is true only when Explorer is not the current tray and its library is changing. For
    /// example, a library change while Templates is shown gives true, and switching to Explorer
    /// turns it back to false. PropertyChanged is raised only when the value actually flips.
    /// </summary>
    protected void CheckBrowsingExplorerInBackground()
    {
      var backup = IsBrowsingExplorerInBackground;
      var check = CurrentBrowser != BrowserTray.Explorer && m_explorer.IsLibraryChanging;
      if (backup != check)
      {
        IsBrowsingExplorerInBackground = check;
        OnPropertyChanged(nameof(IsBrowsingExplorerInBackground));
      }
    }

    /// <summary>
    /// Same rule as the explorer check, applied to the templates tray and library.
    /// </summary>
    protected void CheckBrowsingTemplatesInBackground()
    {
      var backup = IsBrowsingTemplatesInBackground;
      var check = CurrentBrowser != BrowserTray.Templates && m_templates.IsLibraryChanging;
      if (backup != check)
      {
        IsBrowsingTemplatesInBackground = check;
        OnPropertyChanged(nameof(IsBrowsingTemplatesInBackground));
      }
    }

    /// <summary>
    /// Same rule as the explorer check, applied to the examples tray and library.
    /// </summary>
    protected void CheckBrowsingExamplesInBackground()
    {
      var backup = IsBrowsingExamplesInBackground;
      var check = CurrentBrowser != BrowserTray.Examples && m_examples.IsLibraryChanging;
      if (backup != check)
      {
        IsBrowsingExamplesInBackground = check;
        OnPropertyChanged(nameof(IsBrowsingExamplesInBackground));
      }
    }

    /// <summary>
    /// Testing counts as busy in both the Running and Cancelling states, so while the tray is
    /// hidden the flag stays set until a cancel has finished.
    /// </summary>
    protected void CheckTestingInBackground()
    {
      var backup = IsTestingInBackground;
      var check = CurrentBrowser != BrowserTray.Tests && (m_tests.Status == TestingState.Cancelling || m_tests.Status == TestingState.Running);
      if (backup != check)
      {
        IsTestingInBackground = check;
        OnPropertyChanged(nameof(IsTestingInBackground));
      }
    }

    /// <summary>
    /// On explicit disposal, the five aspects this class owns are disposed before deferring to the
    /// base class; with disposing false, only the base runs.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        DisposeAspect(m_recents);
        DisposeAspect(m_projects);
        DisposeAspect(m_publisher);
        DisposeAspect(m_explorer);
        DisposeAspect(m_tests);
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// Restores layout and aspect state. Every key is optional, so an absent entry leaves the
    /// current value in place.
    /// </summary>
    public override void Read(IReader reader)
    {
      // The layout sub-reader is disposed by the using block once its keys are read.
      if (reader.TryGetReader("layout", out var layout))
        using (layout)
        {
          if (layout.TryReadBoolean("showBrowser", out var showBrowser))
            ShowBrowser = showBrowser;
          // Applied through the CurrentBrowser setter, so both the library rule for the Project
          // tray and the change handler run.
          if (layout.TryReadEnum<BrowserTray>("currentBrowser", out var currentBrowser))
            CurrentBrowser = currentBrowser;

          if (layout.TryReadBoolean("showConsole", out var showConsole))
            ShowConsole = showConsole;
          if (layout.TryReadEnum<ConsoleTray>("currentConsole", out var currentConsole))
            CurrentConsole = currentConsole;

          if (layout.TryRead<Bounds>("bounds", out var rect))
            Bounds = rect;
        }

      // Each aspect reads its own named section, keyed by the same names Write uses.
      reader.TryRead("options", m_options);
      reader.TryRead<IMainProjects>("projects", m_projects);
      reader.TryRead("codes", m_codes);
      reader.TryRead("search", m_search);
      reader.TryRead<IMainExplorer>("explorer", m_explorer);
      reader.TryRead("templates", m_templates);
      reader.TryRead("examples", m_examples);
      reader.TryRead<IMainTests>("tests", m_tests);
      reader.TryRead("help", m_help);
      reader.TryRead("problems", m_problems);
      reader.TryRead("breakpoints", m_breakpoints);
      reader.TryRead("variables", m_variables);
      reader.TryRead("callstack", m_callstack);
      reader.TryRead<IMainRecents>("recents", m_recents);
      reader.TryRead<IMainPublisher>("publisher", m_publisher);
    }

    /// <summary>
    /// Stores layout values only when they differ from a default: ShowBrowser and ShowConsole when
    /// true, CurrentBrowser when not Explorer, CurrentConsole when not Terminal. Read then finds
    /// those keys absent and leaves the values unchanged, while Bounds is always written.
    /// </summary>
    public override void Write(IWriter writer)
    {
      using (var layout = writer.GetWriter("layout"))
      {
        if (ShowBrowser)
          layout.WriteBoolean("showBrowser", true);
        if (CurrentBrowser != BrowserTray.Explorer)
          layout.WriteEnum("currentBrowser", CurrentBrowser);
        if (ShowConsole)
          layout.WriteBoolean("showConsole", true);
        if (CurrentConsole != ConsoleTray.Terminal)
          layout.WriteEnum("currentConsole", CurrentConsole);
        layout.Write("bounds", Bounds);
      }

      // Each aspect writes its own section under a name matching its field.
      writer.Write("options", m_options);
      writer.Write<IMainProjects>("projects", m_projects);
      writer.Write("codes", m_codes);
      writer.Write("search", m_search);
      writer.Write<IMainExplorer>("explorer", m_explorer);
      writer.Write("templates", m_templates);
      writer.Write("examples", m_examples);
      writer.Write<IMainTests>("tests", m_tests);
      writer.Write("help", m_help);
      writer.Write("terminal", m_terminal);
      writer.Write("problems", m_problems);
      writer.Write("breakpoints", m_breakpoints);
      writer.Write("variables", m_variables);
      writer.Write("callstack", m_callstack);
      writer.Write<IMainRecents>("recents", m_recents);
      writer.Write<IMainPublisher>("publisher", m_publisher);
    }
  }
}
