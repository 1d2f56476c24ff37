using System.Collections.Generic;
using System.Linq;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Projects;
using RhinoCodeEditor.Aspects;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Tests;

// The main editor's model as the platform's standalone editor builds it (part 003's StandaloneEditorVM), from the
// editor's own view models: 003's LanguagesVM, OptionsVM, ProjectsVM, TestsVM and CommandsVM are the built
// MainLanguagesVM, MainOptionsVM, MainProjectsVM, MainTestsVM and MainCommandsVM here (the project commands, which
// the platform supplies, are left out).
sealed class TestEditorVM : MainEditorVM<IMainCommands, MainLanguagesVM, IEditorActions, IMainOptions, IMainRecents, IMainPublisher,
  IMainCodes, IMainMenuBar, IEditorPrompts, IMainProjects, IMainExplorer, IEditorSearch, IMainTemplates, IMainExamples, IMainTests,
  IEditorHelp, IEditorTerminal, IEditorProblems, IEditorBreakpoints, IEditorVariables, IEditorWatch, IEditorCallStack,
  IEditorHelpCard>
{
  public TestEditorVM(LaunchConfigs configs) : base(configs,
    new MainLanguagesVM(configs), new EditorActionsVM(),
    new MainOptionsVM("tests.editor", "tests.shared", new MainGeneralOptionsVM("tests.editor", "tests.shared"), null),
    new MainRecentsVM(), new MainPublisherVM(configs), new MainCodesVM(configs), new MainMenuBarVM(), new EditorPromptsVM(configs),
    new MainProjectsVM(), new MainExplorerVM(), new EditorSearchVM(), new MainTemplatesVM(), new MainExamplesVM(), new MainTestsVM(),
    new EditorHelpVM(), new EditorTerminalVM(), new EditorProblemsVM(), new EditorBreakpointsVM(), new EditorVariablesVM(),
    new EditorWatchVM(), new EditorCallStackVM(), new EditorHelpCardVM())
  {
    CurrentBrowser = BrowserTray.Help;
    CurrentConsole = ConsoleTray.Terminal;
    ThemeRegistry = RhinoCodeEditor.UI.ThemeRegistry.Service;
  }

  protected override IMainCommands CreateCommands() => new TestCommandsVM(this);

  sealed class TestCommandsVM : MainCommandsVM
  {
    public TestCommandsVM(IMainEditor editor) : base(editor) { }

    public override ICommand CodeAddToProjectCommand => null;
    public override IOneCommand<Window, IProjectItem> ProjectModifyOneCommand => null;
    public override ICommand GetProjectModifyOneCommand(IProjectItem item) => null;
    public override IEnumerable<ICommand> GetProjectsAddCommands(IMainProjects vm, ProjectPath path) => Enumerable.Empty<ICommand>();
  }
}
