/*
 * Declares the editor's command set on top of the shared commands aspect, grouped by area: view
 * toggles, link openers, code and debugger actions, code and debugger option toggles, search,
 * templates, examples, help, terminal, variables, call stack and other modes. Nearly every member
 * is a read-only property holding either a plain ICommand or an IToggleCommand. A few are typed by
 * the argument they take, such as the close command's window and Guid or the search match and
 * codes items.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using RhinoCodeEditor.Commands;
using ICommand = Rhino.Runtime.Code.Editor.Commands.ICommand;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Adding a member here forces every implementing class to supply it. All members are read-only
  /// properties except two methods, GetHelpOpenOneInBrowserCommand and BuildCommands.
  /// </summary>
  public interface IEditorCommands
    : ICommandsAspect
  {
    #region Toggle View Commands

    /// <summary>
    /// Panel and tray visibility is exposed through IToggleCommand rather than plain ICommand;
    /// there is one toggle per browser, console or tray.
    /// </summary>
    IToggleCommand ToggleBrowserCommand { get; }
    IToggleCommand ToggleConsoleCommand { get; }
    IToggleCommand ToggleSearchTrayCommand { get; }
    IToggleCommand ToggleHelpTrayCommand { get; }
    IToggleCommand ToggleTerminalTrayCommand { get; }
    IToggleCommand ToggleProblemsTrayCommand { get; }
    IToggleCommand ToggleDebuggerBreakpointsTrayCommand { get; }
    IToggleCommand ToggleDebuggerVariablesTrayCommand { get; }
    IToggleCommand ToggleDebuggerCallStackTrayCommand { get; }
    IToggleCommand ToggleHelpCardTrayCommand { get; }

    #endregion


    #region Open Link Commands

    /// <summary>
    /// The link and opener commands are all plain ICommand, so none of them takes an argument.
    /// </summary>
    ICommand OpenLogsCommand { get; }
    ICommand OpenErrorsCommand { get; }
    ICommand OpenHelpTopicsCommand { get; }
    ICommand OpenAcknowledgmentsCommand { get; }
    ICommand OpenScriptingGuidesCommand { get; }
    ICommand OpenRhinoPythonBasicsCommand { get; }
    ICommand OpenRhinoPythonGuideCommand { get; }
    ICommand OpenRhinoPythonSamplesCommand { get; }
    ICommand OpenRhinoPythonDiscourseCommand { get; }
    ICommand OpenCommandPromptCommand { get; }

    #endregion


    #region Action Commands

    /// <summary>
    /// There are separate undo/redo pairs, one for code actions and one for general actions.
    /// </summary>
    ICommand UndoLastCodeActionCommand { get; }
    ICommand RedoLastCodeActionCommand { get; }
    ICommand UndoLastActionCommand { get; }
    ICommand RedoLastActionCommand { get; }
    ICommand DismissMessageCommand { get; }
    ICommand CloseEditorCommand { get; }
    /// <summary>
    /// Unlike the other code commands, this one is an IOneCommand parameterized by an Eto Window
    /// and a Guid.
    /// </summary>
    IOneCommand<Eto.Forms.Window, System.Guid> CodeCloseOneCommand { get; }
    ICommand CodeRevertCommand { get; }
    ICommand CodeRevertToStateCommand { get; }
    ICommand CodeRevealCommand { get; }
    ICommand CodeFormatCommand { get; }
    ICommand CodeCopyPathCommand { get; }
    /// <summary>
    /// The run and debug group includes combined run/debug/continue, an alternate run, step
    /// over/into/out, stop and disconnect, plus resetting debugger results and expiring the cache.
    /// </summary>
    ICommand CodeRunDebugContinueCommand { get; }
    ICommand CodeRunAlternateCommand { get; }
    ICommand CodeRunCommand { get; }
    ICommand CodeDebugCommand { get; }
    ICommand CodeDebugContinueCommand { get; }
    ICommand CodeDebugDisconnectCommand { get; }
    ICommand CodeDebugStepOverCommand { get; }
    ICommand CodeDebugStepIntoCommand { get; }
    ICommand CodeDebugStepOutCommand { get; }
    ICommand CodeDebugStopCommand { get; }
    ICommand CodeResetDebuggerResultsCommand { get; }
    ICommand CodeExpireCacheCommand { get; }
    ICommand CodeCutTextCommand { get; }
    ICommand CodeCopyTextCommand { get; }
    ICommand CodePasteTextCommand { get; }
    ICommand CodeSelectTextCommand { get; }
    ICommand CodeGoToTextPositionCommand { get; }
    /// <summary>
    /// Folding, case transforms, indentation conversion, breakpoint toggling and zoom are plain
    /// ICommand, taking no argument.
    /// </summary>
    ICommand CodeFoldLevel1Command { get; }
    ICommand CodeFoldAllCommand { get; }
    ICommand CodeFoldRegionsCommand { get; }
    ICommand CodeUnfoldAllCommand { get; }
    ICommand CodeUnfoldRegionsCommand { get; }
    ICommand CodeTransformSelectedToCamelCaseCommand { get; }
    ICommand CodeTransformSelectedToLowerCaseCommand { get; }
    ICommand CodeTransformSelectedToSnakeCaseCommand { get; }
    ICommand CodeTransformSelectedToTitleCaseCommand { get; }
    ICommand CodeTransformSelectedToUpperCaseCommand { get; }
    ICommand CodeConvertIndentationToSpacesCommand { get; }
    ICommand CodeConvertIndentationToTabsCommand { get; }
    ICommand CodeToggleBreakpointCommand { get; }
    ICommand CodeZoomInCommand { get; }
    ICommand CodeZoomOutCommand { get; }
    ICommand CodeZoomResetCommand { get; }
    ICommand CodePackageAddCommand { get; }

    #endregion


    #region Toggle Code Options

    IToggleCommand ToggleMiniMapCommand { get; }
    IToggleCommand ToggleWhiteSpacesCommand { get; }
    IToggleCommand ToggleLineNumbersCommand { get; }
    IToggleCommand ToggleWordBasedCompleteCommand { get; }
    IToggleCommand ToggleNestedCompleteCommand { get; }
    IToggleCommand ToggleSnippetsCompleteCommand { get; }
    /// <summary>
    /// There are three separate toggles for the any, uncaught and no exception pause policies; the
    /// switch command in the next group is typed by the DebugPauseOnExceptionPolicy enum.
    /// </summary>
    IToggleCommand TogglePauseOnAnyExceptionPolicyCommand { get; }
    IToggleCommand TogglePauseOnUncaughtExceptionPolicyCommand { get; }
    IToggleCommand TogglePauseOnNoExceptionPolicyCommand { get; }
    IToggleCommand ToggleShowVariablesOnDebugCommand { get; }

    #endregion


    #region Toggle Debugger Options

    /// <summary>
    /// This is a switch command parameterized by DebugPauseOnExceptionPolicy, whereas the other
    /// debugger options below are toggles or plain commands.
    /// </summary>
    ISwitchCommand<Rhino.Runtime.Code.Execution.Debugging.DebugPauseOnExceptionPolicy>
      BreakpointsSwitchPauseOnExceptionPolicyCommand { get; }

    IToggleCommand BreakpointsToggleCommand { get; }
    IToggleCommand BreakpointsToggleShowLinesCommand { get; }
    ICommand BreakpointsClearCommand { get; }
    IToggleCommand ProblemsToggleWarningsCommand { get; }
    IToggleCommand ProblemsToggleInfosCommand { get; }
    IToggleCommand VariablesToggleIncludePrivateScopeCommand { get; }
    IToggleCommand VariablesToggleIncludePinnedCommand { get; }

    #endregion


    #region Search Commands

    /// <summary>
    /// Match case, whole word and regex are toggles; the later help group declares its own separate
    /// trio with the same names.
    /// </summary>
    IToggleCommand SearchToggleMatchCaseCommand { get; }
    IToggleCommand SearchToggleWholeWordCommand { get; }
    IToggleCommand SearchToggleRegexCommand { get; }
    ICommand SearchFindReplaceTextCommand { get; }
    ICommand SearchFindNextMatchCommand { get; }
    ICommand SearchFindPrevMatchCommand { get; }
    /// <summary>
    /// Replace-next takes an ISearchMatchItem and replace-all takes an ISearchCodesItem; every
    /// other search command takes no argument.
    /// </summary>
    ICommand<ISearchMatchItem> SearchReplaceNextCommand { get; }
    ICommand<ISearchCodesItem> SearchReplaceAllCommand { get; }
    ICommand SearchClearCommand { get; }
    ICommand SearchPrevTermCommand { get; }
    ICommand SearchNextTermCommand { get; }

    #endregion


    #region Insert Commands

    /// <summary>
    /// Templates and examples each declare the same trio of a filter toggle, clear search and clear
    /// filter.
    /// </summary>
    IToggleCommand TemplatesFilterCommand { get; }
    ICommand TemplatesClearSearchCommand { get; }
    ICommand TemplatesClearFilterCommand { get; }

    #endregion


    #region Examples Commands

    IToggleCommand ExamplesFilterCommand { get; }
    ICommand ExamplesClearSearchCommand { get; }
    ICommand ExamplesClearFilterCommand { get; }

    #endregion


    #region Help Commands

    IToggleCommand HelpToggleMatchCaseCommand { get; }
    IToggleCommand HelpToggleWholeWordCommand { get; }
    IToggleCommand HelpToggleRegexCommand { get; }
    IToggleCommand HelpToggleTipDotsCommand { get; }
    IToggleCommand HelpToggleLegacyLibrariesCommand { get; }
    ICommand HelpPrevTermCommand { get; }
    ICommand HelpNextTermCommand { get; }
    ICommand HelpClearCommand { get; }
    /// <summary>
    /// This is a method rather than a property: it returns a command for the given IHelpItem
    /// instead of exposing one shared instance.
    /// </summary>
    ICommand GetHelpOpenOneInBrowserCommand(IHelpItem item);

    #endregion


    #region Terminal Commands

    IToggleCommand TerminalToggleCaptureLineByLineCommand { get; }
    IToggleCommand TerminalToggleAutoClearCommand { get; }
    /// <summary>
    /// Opening a source is typed by an ExecuteTraceLine argument, while the other terminal commands
    /// take none.
    /// </summary>
    ICommand<Rhino.Runtime.Code.Execution.ExecuteTraceLine> TerminalOpenSourceCommand { get; }
    ICommand TerminalResetZoomCommand { get; }
    ICommand TerminalCopyContentsCommand { get; }
    ICommand TerminalClearCommand { get; }

    #endregion


    #region Variables Commands

    /// <summary>
    /// The variables commands here add collapse, clear search, clear pinned and type display
    /// toggles; the scope and pinned toggles are in the debugger options group.
    /// </summary>
    ICommand VariablesCollapseCommand { get; }
    ICommand VariablesClearSearchCommand { get; }
    ICommand VariablesClearPinnedCommand { get; }
    IToggleCommand VariablesToggleShowTypesCommand { get; }
    IToggleCommand VariablesToggleShowValueTypesCommand { get; }
    IToggleCommand VariablesToggleShowFullTypesCommand { get; }
    IToggleCommand VariablesToggleShowSequenceItemsCommand { get; }

    #endregion


    #region CallStack Commands

    /// <summary>
    /// For the call stack there is a toggle for locking contexts, previous and next frame
    /// navigation, and collapse.
    /// </summary>
    IToggleCommand CallStackToggleLockingContextsCommand { get; }
    ICommand CallStackPrevFrameCommand { get; }
    ICommand CallStackNextFrameCommand { get; }
    ICommand CallStackCollapseCommand { get; }

    #endregion


    #region Other Commands

    /// <summary>
    /// Dev mode, zen mode and the web inspector are toggles; the compiled and traced openers and
    /// the binary save are plain commands.
    /// </summary>
    IToggleCommand ToggleDevModeCommand { get; }
    IToggleCommand ToggleZenModeCommand { get; }
    IToggleCommand ToggleWebInspectorCommand { get; }
    ICommand CodeSaveCommonLanguageBinaryCommand { get; }
    ICommand CodeOpenCompiledCommand { get; }
    ICommand CodeOpenTracedCommand { get; }

    #endregion

    /// <summary>
    /// It takes no argument and returns nothing, so any command set it builds has to be kept in the
    /// properties above.
    /// </summary>
    void BuildCommands();
  }
}
