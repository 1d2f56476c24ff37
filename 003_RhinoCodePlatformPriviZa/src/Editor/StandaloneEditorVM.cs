/*
 * Assembles the standalone editor view model. The constructor builds one view model for each panel
 * and passes them all to the generic base. It then chooses the help browser and terminal trays to
 * start with and stores the theme registry.
 */
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.UI;
using RhinoCodeEditor.Aspects;

namespace RhinoCodePlatform.PriviZa.Editor;

/// <summary>
/// Standalone code editor view model.
/// </summary>
public class StandaloneEditorVM : MainEditorVM<IMainCommands, LanguagesVM, IEditorActions, IMainOptions, IMainRecents, IMainPublisher,
    IMainCodes, IMainMenuBar, IEditorPrompts, IMainProjects, IMainExplorer, IEditorSearch, IMainTemplates, IMainExamples, IMainTests,
    IEditorHelp, IEditorTerminal, IEditorProblems, IEditorBreakpoints, IEditorVariables, IEditorWatch, IEditorCallStack,
    IEditorHelpCard>
{
    public StandaloneEditorVM(ThemeRegistry themes, LaunchConfigs configs) : base(configs,
        new LanguagesVM(configs), new EditorActionsVM(), new OptionsVM(), new MainRecentsVM(), new MainPublisherVM(configs),
        new MainCodesVM(configs), new MainMenuBarVM(), new EditorPromptsVM(configs), new ProjectsVM(), new MainExplorerVM(), new EditorSearchVM(),
        new MainTemplatesVM(), new MainExamplesVM(), new TestsVM(), new EditorHelpVM(), new EditorTerminalVM(),new EditorProblemsVM(),
        new EditorBreakpointsVM(), new EditorVariablesVM(), new EditorWatchVM(), new EditorCallStackVM(),new EditorHelpCardVM())
    {
        CurrentBrowser = BrowserTray.Help;
        CurrentConsole = ConsoleTray.Terminal;
        ThemeRegistry = themes;
    }

    /// <summary>
    /// Commands are made in this override rather than in the base-constructor list, because
    /// CommandsVM needs this editor and C# does not allow `this` in base-constructor arguments.
    /// </summary>
    protected override RhinoCodeEditor.Aspects.IMainCommands CreateCommands()
    {
        return new CommandsVM(this);
    }
}
