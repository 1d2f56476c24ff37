using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor;
using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;
using RhinoCodePlatform.Themes;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodePlatformThemes.Tests;

// The script editor window as the platform opens it with its theme: part 003's Registrar.StartScriptEditing registers
// a PriviZaTheme on the platform's theme source with ThemeRegistry.Service (made current), and PriviZaScriptEditor makes
// the standalone editor's model on ThemeRegistry.Service, builds its commands and menus, and makes the main editor
// window with the model as its data context. Everything of the window runs on the headless platform's UI thread.
sealed class ScriptEditorWindow
{
  public EditorVM Model { get; }
  public MainEditor Form { get; }

  ScriptEditorWindow(EditorVM model, MainEditor form)
  {
    Model = model;
    Form = form;
  }

  // The platform's theme (Registrar.StartScriptEditing), registered once for the process: its id is its source's path,
  // and the registry keeps the first theme of an id (Registrar.ToggleDesignMode swaps the source of that one).
  static PriviZaTheme s_theme;

  public static PriviZaTheme PlatformTheme => OnUI(() =>
  {
    if (s_theme is null)
    {
      s_theme = new PriviZaTheme(new PriviZaAssemblyThemeSource("rhino", "rhino.zen"), name: "Rhino (Classic)") { ZenMode = false };
      ThemeRegistry.Service.RegisterTheme(s_theme, activate: true);
    }
    return s_theme;
  });

  public static ScriptEditorWindow Open() => OnUI(() =>
  {
    PlatformTheme.ToString();
    var id = Guid.NewGuid();
    var model = new EditorVM(ThemeRegistry.Service, new LaunchConfigs(id, id));
    model.Commands.BuildCommands();
    model.MenuBar.BuildMenus();
    var form = new MainEditor(null, null, null, true) { DataContext = model };
    model.Window = form;
    form.BeginEdit();
    return new ScriptEditorWindow(model, form);
  });

  public void Close() => OnUI(() =>
  {
    Form.Close();
    Model.Dispose();
  });

  // The window's menu items that run the command (the menu bar shows each command with the theme's icon).
  public List<ButtonMenuItem> MenuItemsOf(string commandId) => OnUI(() => Items(Form.Menu.Items)
    .OfType<ButtonMenuItem>().Where(i => CommandOf(i)?.Id == commandId).ToList());

  static ICommand CommandOf(MenuItem item) => item switch
  {
    RhinoCodeEditor.Components.CommandButtonMenu c => c.Command,
    RhinoCodeEditor.Components.CommandToggleButtonMenu t => t.Command,
    _ => null,
  };

  // Every command the window's menus show, with the icon each shows.
  public List<(string id, Eto.Drawing.Image image)> MenuCommands() => OnUI(() => Items(Form.Menu.Items)
    .OfType<ButtonMenuItem>().Where(i => CommandOf(i) is not null).Select(i => (CommandOf(i).Id, i.Image)).ToList());

  static IEnumerable<MenuItem> Items(IEnumerable<MenuItem> items)
    => items.SelectMany(i => new[] { i }.Concat(i is ButtonMenuItem b ? Items(b.Items) : Enumerable.Empty<MenuItem>()));

  public static T OnUI<T>(Func<T> func) => Eto.Headless.Platform.Start().Invoke(func);

  public static void OnUI(Action action) => Eto.Headless.Platform.Start().Invoke(action);

  // Waits (polling on the UI thread) until the window's state passes the check.
  public static async Task<T> Until<T>(Func<T> get, Func<T, bool> passes, string what, int seconds = 20)
  {
    var end = DateTime.UtcNow.AddSeconds(seconds);
    while (true)
    {
      var value = OnUI(get);
      if (passes(value))
        return value;
      if (DateTime.UtcNow > end)
        throw new TimeoutException($"Timed out waiting for {what} (last: {value})");
      await Task.Delay(50);
    }
  }
}

// The standalone editor's model as part 003's StandaloneEditorVM makes it (on the theme registry it is given), from the
// editor's own view models (the project commands, which the platform supplies, are left out).
sealed class EditorVM : MainEditorVM<IMainCommands, MainLanguagesVM, IEditorActions, IMainOptions, IMainRecents, IMainPublisher,
  IMainCodes, IMainMenuBar, IEditorPrompts, IMainProjects, IMainExplorer, IEditorSearch, IMainTemplates, IMainExamples, IMainTests,
  IEditorHelp, IEditorTerminal, IEditorProblems, IEditorBreakpoints, IEditorVariables, IEditorWatch, IEditorCallStack,
  IEditorHelpCard>
{
  public EditorVM(ThemeRegistry themes, LaunchConfigs configs) : base(configs,
    new MainLanguagesVM(configs), new EditorActionsVM(),
    new MainOptionsVM("tests.theme", "tests.shared", new MainGeneralOptionsVM("tests.theme", "tests.shared"), null),
    new MainRecentsVM(), new MainPublisherVM(configs), new MainCodesVM(configs), new MainMenuBarVM(), new EditorPromptsVM(configs),
    new MainProjectsVM(), new MainExplorerVM(), new EditorSearchVM(), new MainTemplatesVM(), new MainExamplesVM(), new MainTestsVM(),
    new EditorHelpVM(), new EditorTerminalVM(), new EditorProblemsVM(), new EditorBreakpointsVM(), new EditorVariablesVM(),
    new EditorWatchVM(), new EditorCallStackVM(), new EditorHelpCardVM())
  {
    CurrentBrowser = BrowserTray.Help;
    CurrentConsole = ConsoleTray.Terminal;
    ThemeRegistry = themes;
  }

  protected override IMainCommands CreateCommands() => new Commands(this);

  sealed class Commands : MainCommandsVM
  {
    public Commands(IMainEditor editor) : base(editor) { }

    public override ICommand CodeAddToProjectCommand => null;
    public override IOneCommand<Window, IProjectItem> ProjectModifyOneCommand => null;
    public override ICommand GetProjectModifyOneCommand(IProjectItem item) => null;
    public override IEnumerable<ICommand> GetProjectsAddCommands(IMainProjects vm, ProjectPath path) => Enumerable.Empty<ICommand>();
  }
}
