/*
 * Exposes the editor's commands as one property per command, each returning an instance of a
 * concrete command class closed over IEditor, most of them obtained through the base class's
 * GetInstance<T>. The constructor creates no commands; a command's getter runs only when its
 * property is read. BuildCommands<T> uses reflection to walk the public properties of a type T,
 * reads each same-named property on this object to force its getter, and raises a change
 * notification under that name. The three pause-on-exception toggles share one command class that
 * needs a policy argument, so they are built and registered by hand and kept in fields.
 */
using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.Runtime.Code.Execution;
using Rhino.Runtime.Code.Execution.Debugging;
using System;
using System.Linq;

namespace RhinoCodeEditor.Aspects
{
  /// <summary>
  /// Implements IEditorCommands on top of CommandsAspect, with IEditorCommand as the base's command
  /// type. Most members are virtual so a derived view-model can swap in a different command for one
  /// entry. The abstract members (BuildCommands, CloseEditorCommand, SearchFindReplaceTextCommand,
  /// TerminalClearCommand) must be supplied by each concrete editor.
  /// </summary>
  public abstract class EditorCommandsVM<TEditor> :
    Rhino.Runtime.Code.Editor.Aspects.CommandsAspect<TEditor, IEditorCommand>,
    IEditorCommands where TEditor : IEditor
  {
    #region Exception Policy Commands
    /// <summary>
    /// Backing field for the "pause on any exception" toggle. It stays null until
    /// TogglePauseOnAnyExceptionPolicyCommand is first read. It is protected, so a subclass may
    /// assign it earlier, and the getter then returns that object without calling Register on it.
    /// </summary>
    protected RhinoCodeEditor.Commands.TogglePauseOnExceptionPolicyCommand<IEditor> m_pauseOnAnyCmd;
    /// <summary>
    /// Backing field for the "pause on uncaught exception" toggle. It is filled lazily by
    /// TogglePauseOnUncaughtExceptionPolicyCommand and follows the same null-then-register rule as
    /// m_pauseOnAnyCmd.
    /// </summary>
    protected RhinoCodeEditor.Commands.TogglePauseOnExceptionPolicyCommand<IEditor> m_pauseOnUncaughtCmd;
    /// <summary>
    /// Backing field for the "pause on no exception" toggle. It is filled lazily by
    /// TogglePauseOnNoExceptionPolicyCommand and follows the same null-then-register rule as the
    /// other two.
    /// </summary>
    protected RhinoCodeEditor.Commands.TogglePauseOnExceptionPolicyCommand<IEditor> m_pauseOnNoneCmd;
    #endregion

    /// <summary>
    /// Only hands the editor to the base class. No command is created here, so a freshly built
    /// instance has none of its commands until a property is read or BuildCommands runs.
    /// </summary>
    public EditorCommandsVM(TEditor editor) : base(editor)
    {
    }

    /// <summary>
    /// Concrete editors decide which set of commands to materialise. The protected generic overload
    /// below offers a reflection-driven way to do it for every property a given type declares.
    /// </summary>
    public abstract void BuildCommands();

    /// <summary>
    /// Forces creation of every command that T names and announces each one. For example, if T
    /// declares CodeRunCommand, the loop finds this class's CodeRunCommand property and reads it.
    /// That read calls GetInstance&lt;CodeRunCommand&lt;IEditor&gt;&gt;(), and then
    /// OnPropertyChanged("CodeRunCommand") fires.
    /// </summary>
    protected virtual void BuildCommands<T>()
    {
      // typeof(T).GetProperties() returns only public properties. When T is an interface, it lists
      // only the members that interface declares itself, not those of interfaces it extends, so
      // inherited command properties are skipped unless T is the type that declares them.
      var props = typeof(T).GetProperties();
      foreach (var prop in props)
      {
        // The lookup runs on GetType(), the runtime type, so an override in a derived view-model
        // or an implementation of an abstract member here is what gets read. A name in T with no
        // matching public property on this object returns null and is silently skipped.
        var def = GetType().GetProperty(prop.Name);
        if (def != null)
        {
          // The value is discarded on purpose. Reading the property is what matters, because it
          // runs the getter, which calls GetInstance or, for the exception-policy toggles,
          // constructs and registers the command.
          _ = def.GetValue(this);
          // The notification is raised only after the getter has run, so a listener that reads the
          // property in response gets the command instead of triggering its creation.
          OnPropertyChanged(prop.Name);
        }
      }
    }

    /// <summary>
    /// Each expression-bodied property from here on calls GetInstance with a concrete command class
    /// from RhinoCodeEditor.Commands closed over IEditor. Nothing is stored in this class, so every
    /// read goes back to GetInstance, and whether the same object comes back each time is up to the
    /// base class.
    /// </summary>
    public virtual ICommand OpenLogsCommand => GetInstance<RhinoCodeEditor.Commands.OpenLogsCommand<IEditor>>();
    public virtual ICommand OpenErrorsCommand => GetInstance<RhinoCodeEditor.Commands.OpenErrorsCommand<IEditor>>();
    /// <summary>
    /// Properties typed IToggleCommand expose commands with an on/off state, while ICommand ones
    /// are plain actions. A derived override must keep the declared return type.
    /// </summary>
    public virtual IToggleCommand ToggleBrowserCommand => GetInstance<RhinoCodeEditor.Commands.ToggleBrowserCommand<IEditor>>();
    public virtual IToggleCommand ToggleConsoleCommand => GetInstance<RhinoCodeEditor.Commands.ToggleConsoleCommand<IEditor>>();
    public virtual IToggleCommand ToggleSearchTrayCommand => GetInstance<RhinoCodeEditor.Commands.ToggleSearchTrayCommand<IEditor>>();
    public virtual IToggleCommand ToggleHelpTrayCommand => GetInstance<RhinoCodeEditor.Commands.ToggleHelpTrayCommand<IEditor>>();
    public virtual IToggleCommand ToggleTerminalTrayCommand => GetInstance<RhinoCodeEditor.Commands.ToggleTerminalTrayCommand<IEditor>>();
    public virtual IToggleCommand ToggleProblemsTrayCommand => GetInstance<RhinoCodeEditor.Commands.ToggleProblemsTrayCommand<IEditor>>();
    public virtual IToggleCommand ToggleDebuggerBreakpointsTrayCommand => GetInstance<RhinoCodeEditor.Commands.ToggleDebuggerBreakpointsTrayCommand<IEditor>>();
    public virtual IToggleCommand ToggleDebuggerVariablesTrayCommand => GetInstance<RhinoCodeEditor.Commands.ToggleDebuggerVariablesTrayCommand<IEditor>>();
    public virtual IToggleCommand ToggleDebuggerCallStackTrayCommand => GetInstance<RhinoCodeEditor.Commands.ToggleDebuggerCallStackTrayCommand<IEditor>>();
    public virtual IToggleCommand ToggleHelpCardTrayCommand => GetInstance<RhinoCodeEditor.Commands.ToggleHelpCardTrayCommand<IEditor>>();

    /// <summary>
    /// Help and documentation entry points use the same GetInstance pattern, each with its own
    /// command class and no arguments.
    /// </summary>
    public virtual ICommand OpenHelpTopicsCommand => GetInstance<RhinoCodeEditor.Commands.OpenHelpTopicsCommand<IEditor>>();
    public virtual ICommand OpenAcknowledgmentsCommand => GetInstance<RhinoCodeEditor.Commands.OpenAcknowledgmentsCommand<IEditor>>();
    public virtual ICommand OpenScriptingGuidesCommand => GetInstance<RhinoCodeEditor.Commands.OpenScriptingGuidesCommand<IEditor>>();
    public virtual ICommand OpenRhinoPythonBasicsCommand => GetInstance<RhinoCodeEditor.Commands.OpenRhinoPythonBasicsCommand<IEditor>>();
    public virtual ICommand OpenRhinoPythonGuideCommand => GetInstance<RhinoCodeEditor.Commands.OpenRhinoPythonGuideCommand<IEditor>>();
    public virtual ICommand OpenRhinoPythonSamplesCommand => GetInstance<RhinoCodeEditor.Commands.OpenRhinoPythonSamplesCommand<IEditor>>();
    public virtual ICommand OpenRhinoPythonDiscourseCommand => GetInstance<RhinoCodeEditor.Commands.OpenRhinoPythonDiscourseCommand<IEditor>>();
    public virtual ICommand OpenCommandPromptCommand => GetInstance<RhinoCodeEditor.Commands.OpenCommandPromptCommand<IEditor>>();
    /// <summary>
    /// The code-action undo/redo pair and the general undo/redo pair use separate command classes
    /// and are exposed as independent properties.
    /// </summary>
    public virtual ICommand UndoLastCodeActionCommand => GetInstance<RhinoCodeEditor.Commands.UndoLastCodeActionCommand<IEditor>>();
    public virtual ICommand RedoLastCodeActionCommand => GetInstance<RhinoCodeEditor.Commands.RedoLastCodeActionCommand<IEditor>>();
    public virtual ICommand UndoLastActionCommand => GetInstance<RhinoCodeEditor.Commands.UndoLastActionCommand<IEditor>>();
    public virtual ICommand RedoLastActionCommand => GetInstance<RhinoCodeEditor.Commands.RedoLastActionCommand<IEditor>>();
    public virtual ICommand DismissMessageCommand => GetInstance<RhinoCodeEditor.Commands.DismissMessageCommand<IEditor>>();
    /// <summary>
    /// The three abstract commands have no default here. Every concrete editor has to return an
    /// object for them, and BuildCommands&lt;T&gt; reads them through the derived class's
    /// implementation.
    /// </summary>
    public abstract ICommand CloseEditorCommand { get; }
    public abstract ICommand SearchFindReplaceTextCommand { get; }
    public abstract ICommand TerminalClearCommand { get; }

    /// <summary>
    /// This one is typed with two generic arguments, an Eto.Forms.Window and a Guid, unlike the
    /// parameterless ICommand entries around it. Callers therefore go through the IOneCommand
    /// interface to use it.
    /// </summary>
    public virtual IOneCommand<Eto.Forms.Window, Guid> CodeCloseOneCommand => GetInstance<RhinoCodeEditor.Commands.CodeCloseOneCommand<IEditor>>();
    public virtual ICommand CodeRevertCommand => GetInstance<RhinoCodeEditor.Commands.CodeRevertCommand<IEditor>>();
    public virtual ICommand CodeRevertToStateCommand => GetInstance<RhinoCodeEditor.Commands.CodeRevertToStateCommand<IEditor>>();
    public virtual ICommand CodeRevealCommand => GetInstance<RhinoCodeEditor.Commands.CodeRevealCommand<IEditor>>();
    public virtual ICommand CodeFormatCommand => GetInstance<RhinoCodeEditor.Commands.CodeFormatCommand<IEditor>>();
    public virtual ICommand CodeCopyPathCommand => GetInstance<RhinoCodeEditor.Commands.CodeCopyPathCommand<IEditor>>();
    /// <summary>
    /// The run/debug group, including step over/into/out, stop and disconnect, resolves each action
    /// to its own command class. Changing one entry does not affect the others.
    /// </summary>
    public virtual ICommand CodeRunDebugContinueCommand => GetInstance<RhinoCodeEditor.Commands.CodeRunDebugContinueCommand<IEditor>>();
    public virtual ICommand CodeRunAlternateCommand => GetInstance<RhinoCodeEditor.Commands.CodeRunAlternateCommand<IEditor>>();
    public virtual ICommand CodeRunCommand => GetInstance<RhinoCodeEditor.Commands.CodeRunCommand<IEditor>>();
    public virtual ICommand CodeDebugCommand => GetInstance<RhinoCodeEditor.Commands.CodeDebugCommand<IEditor>>();
    public virtual ICommand CodeDebugContinueCommand => GetInstance<RhinoCodeEditor.Commands.CodeDebugContinueCommand<IEditor>>();
    public virtual ICommand CodeDebugDisconnectCommand => GetInstance<RhinoCodeEditor.Commands.CodeDebugDisconnectCommand<IEditor>>();
    public virtual ICommand CodeDebugStepOverCommand => GetInstance<RhinoCodeEditor.Commands.CodeDebugStepOverCommand<IEditor>>();
    public virtual ICommand CodeDebugStepIntoCommand => GetInstance<RhinoCodeEditor.Commands.CodeDebugStepIntoCommand<IEditor>>();
    public virtual ICommand CodeDebugStepOutCommand => GetInstance<RhinoCodeEditor.Commands.CodeDebugStepOutCommand<IEditor>>();
    public virtual ICommand CodeDebugStopCommand => GetInstance<RhinoCodeEditor.Commands.CodeDebugStopCommand<IEditor>>();
    public virtual ICommand CodeResetDebuggerResultsCommand => GetInstance<RhinoCodeEditor.Commands.CodeResetDebuggerResultsCommand<IEditor>>();
    public virtual ICommand CodeExpireCacheCommand => GetInstance<RhinoCodeEditor.Commands.CodeExpireCacheCommand<IEditor>>();
    public virtual ICommand CodeCutTextCommand => GetInstance<RhinoCodeEditor.Commands.CodeCutTextCommand<IEditor>>();
    public virtual ICommand CodeCopyTextCommand => GetInstance<RhinoCodeEditor.Commands.CodeCopyTextCommand<IEditor>>();
    public virtual ICommand CodePasteTextCommand => GetInstance<RhinoCodeEditor.Commands.CodePasteTextCommand<IEditor>>();
    public virtual ICommand CodeSelectTextCommand => GetInstance<RhinoCodeEditor.Commands.CodeSelectTextCommand<IEditor>>();
    public virtual ICommand CodeGoToTextPositionCommand => GetInstance<RhinoCodeEditor.Commands.CodeGoToTextPositionCommand<IEditor>>();
    /// <summary>
    /// The folding, indentation-conversion and case-transform commands are likewise separate
    /// classes, one per menu action.
    /// </summary>
    public virtual ICommand CodeFoldLevel1Command => GetInstance<RhinoCodeEditor.Commands.CodeFoldLevel1Command<IEditor>>();
    public virtual ICommand CodeFoldAllCommand => GetInstance<RhinoCodeEditor.Commands.CodeFoldAllCommand<IEditor>>();
    public virtual ICommand CodeFoldRegionsCommand => GetInstance<RhinoCodeEditor.Commands.CodeFoldRegionsCommand<IEditor>>();
    public virtual ICommand CodeUnfoldAllCommand => GetInstance<RhinoCodeEditor.Commands.CodeUnfoldAllCommand<IEditor>>();
    public virtual ICommand CodeUnfoldRegionsCommand => GetInstance<RhinoCodeEditor.Commands.CodeUnfoldRegionsCommand<IEditor>>();
    public virtual ICommand CodeConvertIndentationToSpacesCommand => GetInstance<RhinoCodeEditor.Commands.CodeConvertIndentationToSpacesCommand<IEditor>>();
    public virtual ICommand CodeConvertIndentationToTabsCommand => GetInstance<RhinoCodeEditor.Commands.CodeConvertIndentationToTabsCommand<IEditor>>();
    public virtual ICommand CodeTransformSelectedToCamelCaseCommand => GetInstance<RhinoCodeEditor.Commands.CodeTransformSelectedToCamelCaseCommand<IEditor>>();
    public virtual ICommand CodeTransformSelectedToLowerCaseCommand => GetInstance<RhinoCodeEditor.Commands.CodeTransformSelectedToLowerCaseCommand<IEditor>>();
    public virtual ICommand CodeTransformSelectedToSnakeCaseCommand => GetInstance<RhinoCodeEditor.Commands.CodeTransformSelectedToSnakeCaseCommand<IEditor>>();
    public virtual ICommand CodeTransformSelectedToTitleCaseCommand => GetInstance<RhinoCodeEditor.Commands.CodeTransformSelectedToTitleCaseCommand<IEditor>>();
    public virtual ICommand CodeTransformSelectedToUpperCaseCommand => GetInstance<RhinoCodeEditor.Commands.CodeTransformSelectedToUpperCaseCommand<IEditor>>();
    /// <summary>
    /// The breakpoint toggle on the code surface is distinct from the breakpoints-tray commands
    /// further down, such as BreakpointsToggleCommand and BreakpointsClearCommand.
    /// </summary>
    public virtual ICommand CodeToggleBreakpointCommand => GetInstance<RhinoCodeEditor.Commands.CodeToggleBreakpointCommand<IEditor>>();
    public virtual ICommand CodeZoomInCommand => GetInstance<RhinoCodeEditor.Commands.CodeZoomInCommand<IEditor>>();
    public virtual ICommand CodeZoomOutCommand => GetInstance<RhinoCodeEditor.Commands.CodeZoomOutCommand<IEditor>>();
    public virtual ICommand CodeZoomResetCommand => GetInstance<RhinoCodeEditor.Commands.CodeZoomResetCommand<IEditor>>();
    public virtual ICommand CodePackageAddCommand => GetInstance<RhinoCodeEditor.Commands.CodePackageAddCommand<IEditor>>();
    /// <summary>
    /// Editor display and completion options are exposed as toggle commands.
    /// </summary>
    public virtual IToggleCommand ToggleMiniMapCommand => GetInstance<RhinoCodeEditor.Commands.ToggleMiniMapCommand<IEditor>>();
    public virtual IToggleCommand ToggleWhiteSpacesCommand => GetInstance<RhinoCodeEditor.Commands.ToggleWhiteSpacesCommand<IEditor>>();
    public virtual IToggleCommand ToggleLineNumbersCommand => GetInstance<RhinoCodeEditor.Commands.ToggleLineNumbersCommand<IEditor>>();
    public virtual IToggleCommand ToggleWordBasedCompleteCommand => GetInstance<RhinoCodeEditor.Commands.ToggleWordBasedCompleteCommand<IEditor>>();
    public virtual IToggleCommand ToggleNestedCompleteCommand => GetInstance<RhinoCodeEditor.Commands.ToggleNestedCompleteCommand<IEditor>>();
    public virtual IToggleCommand ToggleSnippetsCompleteCommand => GetInstance<RhinoCodeEditor.Commands.ToggleSnippetsCompleteCommand<IEditor>>();

    /// <summary>
    /// Builds the command on first read with DebugPauseOnExceptionPolicy.Any and registers it with
    /// the base class exactly once. Later reads return the cached field. GetInstance&lt;T&gt;()
    /// takes only a type argument and cannot pass the policy, which is why this is constructed by
    /// hand.
    /// </summary>
    public virtual IToggleCommand TogglePauseOnAnyExceptionPolicyCommand
    {
      get
      {
        if (m_pauseOnAnyCmd == null)
        {
          m_pauseOnAnyCmd = new RhinoCodeEditor.Commands.TogglePauseOnExceptionPolicyCommand<IEditor>(DebugPauseOnExceptionPolicy.Any);
          // Register runs only inside the null branch, so repeated reads do not register the same
          // command twice.
          Register(m_pauseOnAnyCmd);
        }
        return m_pauseOnAnyCmd;
      }
    }
    /// <summary>
    /// Same lazy pattern as the Any toggle, but constructed with
    /// DebugPauseOnExceptionPolicy.Uncaught and cached in m_pauseOnUncaughtCmd.
    /// </summary>
    public virtual IToggleCommand TogglePauseOnUncaughtExceptionPolicyCommand
    {
      get
      {
        if (m_pauseOnUncaughtCmd == null)
        {
          m_pauseOnUncaughtCmd = new RhinoCodeEditor.Commands.TogglePauseOnExceptionPolicyCommand<IEditor>(DebugPauseOnExceptionPolicy.Uncaught);
          Register(m_pauseOnUncaughtCmd);
        }
        return m_pauseOnUncaughtCmd;
      }
    }
    /// <summary>
    /// Same lazy pattern again, with DebugPauseOnExceptionPolicy.None, cached in m_pauseOnNoneCmd.
    /// Each of the three toggles is a separate instance even though they share one class.
    /// </summary>
    public virtual IToggleCommand TogglePauseOnNoExceptionPolicyCommand
    {
      get
      {
        if (m_pauseOnNoneCmd == null)
        {
          m_pauseOnNoneCmd = new RhinoCodeEditor.Commands.TogglePauseOnExceptionPolicyCommand<IEditor>(DebugPauseOnExceptionPolicy.None);
          Register(m_pauseOnNoneCmd);
        }
        return m_pauseOnNoneCmd;
      }
    }

    public virtual IToggleCommand ToggleShowVariablesOnDebugCommand => GetInstance<RhinoCodeEditor.Commands.ToggleShowVariablesOnDebugCommand<IEditor>>();
    /// <summary>
    /// This is a switch command typed by DebugPauseOnExceptionPolicy and comes from GetInstance
    /// like the other entries. It is a separate object from the three hand-built toggles above.
    /// </summary>
    public virtual ISwitchCommand<DebugPauseOnExceptionPolicy> BreakpointsSwitchPauseOnExceptionPolicyCommand => GetInstance<RhinoCodeEditor.Commands.BreakpointsSwitchPauseOnExceptionPolicyCommand<IEditor>>();
    public virtual IToggleCommand BreakpointsToggleCommand => GetInstance<RhinoCodeEditor.Commands.BreakpointsToggleCommand<IEditor>>();
    public virtual IToggleCommand BreakpointsToggleShowLinesCommand => GetInstance<RhinoCodeEditor.Commands.BreakpointsToggleShowLinesCommand<IEditor>>();
    public virtual ICommand BreakpointsClearCommand => GetInstance<RhinoCodeEditor.Commands.BreakpointsClearCommand<IEditor>>();
    public virtual IToggleCommand ProblemsToggleWarningsCommand => GetInstance<RhinoCodeEditor.Commands.ProblemsToggleWarningsCommand<IEditor>>();
    public virtual IToggleCommand ProblemsToggleInfosCommand => GetInstance<RhinoCodeEditor.Commands.ProblemsToggleInfosCommand<IEditor>>();
    public virtual IToggleCommand VariablesToggleIncludePrivateScopeCommand => GetInstance<RhinoCodeEditor.Commands.VariablesToggleIncludePrivateScopeCommand<IEditor>>();
    public virtual IToggleCommand VariablesToggleIncludePinnedCommand => GetInstance<RhinoCodeEditor.Commands.VariablesToggleIncludePinnedCommand<IEditor>>();
    public virtual IToggleCommand CallStackToggleLockingContextsCommand => GetInstance<RhinoCodeEditor.Commands.CallStackToggleLockingContextsCommand<IEditor>>();
    /// <summary>
    /// Call-stack navigation and collapse commands act on the debugger's call-stack tray. Their
    /// behaviour lives entirely in the command classes.
    /// </summary>
    public virtual ICommand CallStackPrevFrameCommand => GetInstance<RhinoCodeEditor.Commands.CallStackPrevFrameCommand<IEditor>>();
    public virtual ICommand CallStackNextFrameCommand => GetInstance<RhinoCodeEditor.Commands.CallStackNextFrameCommand<IEditor>>();
    public virtual ICommand CallStackCollapseCommand => GetInstance<RhinoCodeEditor.Commands.CallStackCollapseCommand<IEditor>>();
    public virtual IToggleCommand SearchToggleMatchCaseCommand => GetInstance<RhinoCodeEditor.Commands.SearchToggleMatchCaseCommand<IEditor>>();
    public virtual IToggleCommand SearchToggleWholeWordCommand => GetInstance<RhinoCodeEditor.Commands.SearchToggleWholeWordCommand<IEditor>>();
    public virtual IToggleCommand SearchToggleRegexCommand => GetInstance<RhinoCodeEditor.Commands.SearchToggleRegexCommand<IEditor>>();
    public virtual ICommand SearchFindNextMatchCommand => GetInstance<RhinoCodeEditor.Commands.SearchFindNextMatchCommand<IEditor>>();
    public virtual ICommand SearchFindPrevMatchCommand => GetInstance<RhinoCodeEditor.Commands.SearchFindPrevMatchCommand<IEditor>>();
    /// <summary>
    /// The replace commands take a typed argument: ISearchMatchItem for a single replace and
    /// ISearchCodesItem for replace-all. Invoke them through those generic ICommand interfaces.
    /// </summary>
    public virtual ICommand<ISearchMatchItem> SearchReplaceNextCommand => GetInstance<RhinoCodeEditor.Commands.SearchReplaceNextCommand<IEditor>>();
    public virtual ICommand<ISearchCodesItem> SearchReplaceAllCommand => GetInstance<RhinoCodeEditor.Commands.SearchReplaceAllCommand<IEditor>>();
    public virtual ICommand SearchClearCommand => GetInstance<RhinoCodeEditor.Commands.SearchClearCommand<IEditor>>();
    public virtual ICommand SearchPrevTermCommand => GetInstance<RhinoCodeEditor.Commands.SearchPrevTermCommand<IEditor>>();
    public virtual ICommand SearchNextTermCommand => GetInstance<RhinoCodeEditor.Commands.SearchNextTermCommand<IEditor>>();
    /// <summary>
    /// The templates, examples and help panels each get their own filter, clear and toggle commands
    /// rather than sharing one set.
    /// </summary>
    public virtual IToggleCommand TemplatesFilterCommand => GetInstance<RhinoCodeEditor.Commands.TemplatesFilterCommand<IEditor>>();
    public virtual ICommand TemplatesClearSearchCommand => GetInstance<RhinoCodeEditor.Commands.TemplatesClearSearchCommand<IEditor>>();
    public virtual ICommand TemplatesClearFilterCommand => GetInstance<RhinoCodeEditor.Commands.TemplatesClearFilterCommand<IEditor>>();

    public virtual IToggleCommand ExamplesFilterCommand => GetInstance<RhinoCodeEditor.Commands.ExamplesFilterCommand<IEditor>>();
    public virtual ICommand ExamplesClearSearchCommand => GetInstance<RhinoCodeEditor.Commands.ExamplesClearSearchCommand<IEditor>>();
    public virtual ICommand ExamplesClearFilterCommand => GetInstance<RhinoCodeEditor.Commands.ExamplesClearFilterCommand<IEditor>>();
    
    /// <summary>
    /// The help search toggles mirror the search-tray ones (match case, whole word, regex) but are
    /// separate command classes.
    /// </summary>
    public virtual IToggleCommand HelpToggleMatchCaseCommand => GetInstance<RhinoCodeEditor.Commands.HelpToggleMatchCaseCommand<IEditor>>();
    public virtual IToggleCommand HelpToggleWholeWordCommand => GetInstance<RhinoCodeEditor.Commands.HelpToggleWholeWordCommand<IEditor>>();
    public virtual IToggleCommand HelpToggleRegexCommand => GetInstance<RhinoCodeEditor.Commands.HelpToggleRegexCommand<IEditor>>();
    public virtual IToggleCommand HelpToggleTipDotsCommand => GetInstance<RhinoCodeEditor.Commands.HelpToggleTipDotsCommand<IEditor>>();
    public virtual IToggleCommand HelpToggleLegacyLibrariesCommand => GetInstance<RhinoCodeEditor.Commands.HelpToggleLegacyLibrariesCommand<IEditor>>();
    public virtual ICommand HelpPrevTermCommand => GetInstance<RhinoCodeEditor.Commands.HelpPrevTermCommand<IEditor>>();
    public virtual ICommand HelpNextTermCommand => GetInstance<RhinoCodeEditor.Commands.HelpNextTermCommand<IEditor>>();
    public virtual ICommand HelpClearCommand => GetInstance<RhinoCodeEditor.Commands.HelpClearCommand<IEditor>>();
    public virtual IToggleCommand TerminalToggleCaptureLineByLineCommand => GetInstance<RhinoCodeEditor.Commands.TerminalToggleCaptureLineByLineCommand<IEditor>>();
    public virtual IToggleCommand TerminalToggleAutoClearCommand => GetInstance<RhinoCodeEditor.Commands.TerminalToggleAutoClearCommand<IEditor>>();
    /// <summary>
    /// Takes an ExecuteTraceLine argument, so whoever invokes it must pass the trace line to open.
    /// </summary>
    public virtual ICommand<ExecuteTraceLine> TerminalOpenSourceCommand => GetInstance<RhinoCodeEditor.Commands.TerminalOpenSourceCommand<IEditor>>();
    public virtual ICommand TerminalResetZoomCommand => GetInstance<RhinoCodeEditor.Commands.TerminalResetZoomCommand<IEditor>>();
    public virtual ICommand TerminalCopyContentsCommand => GetInstance<RhinoCodeEditor.Commands.TerminalCopyContentsCommand<IEditor>>();
    public virtual ICommand VariablesCollapseCommand => GetInstance<RhinoCodeEditor.Commands.VariablesCollapseCommand<IEditor>>();
    public virtual ICommand VariablesClearSearchCommand => GetInstance<RhinoCodeEditor.Commands.VariablesClearSearchCommand<IEditor>>();
    public virtual ICommand VariablesClearPinnedCommand => GetInstance<RhinoCodeEditor.Commands.VariablesClearPinnedCommand<IEditor>>();
    public virtual IToggleCommand VariablesToggleShowTypesCommand => GetInstance<RhinoCodeEditor.Commands.VariablesToggleShowTypesCommand<IEditor>>();
    public virtual IToggleCommand VariablesToggleShowValueTypesCommand => GetInstance<RhinoCodeEditor.Commands.VariablesToggleShowSlotTypesCommand<IEditor>>();
    public virtual IToggleCommand VariablesToggleShowFullTypesCommand => GetInstance<RhinoCodeEditor.Commands.VariablesToggleShowFullTypesCommand<IEditor>>();
    public virtual IToggleCommand VariablesToggleShowSequenceItemsCommand => GetInstance<RhinoCodeEditor.Commands.VariablesToggleShowSequenceItemsCommand<IEditor>>();
    /// <summary>
    /// The developer, zen and web-inspector mode switches are toggle commands obtained the same way
    /// as the rest.
    /// </summary>
    public virtual IToggleCommand ToggleDevModeCommand => GetInstance<RhinoCodeEditor.Commands.ToggleDevModeCommand<IEditor>>();
    public virtual IToggleCommand ToggleZenModeCommand => GetInstance<RhinoCodeEditor.Commands.ToggleZenModeCommand<IEditor>>();
    public virtual IToggleCommand ToggleWebInspectorCommand => GetInstance<RhinoCodeEditor.Commands.ToggleWebInspectorCommand<IEditor>>();
    /// <summary>
    /// The compile-related code commands (save binary, open compiled, open traced) use the
    /// GetInstance pattern with no arguments.
    /// </summary>
    public virtual ICommand CodeSaveCommonLanguageBinaryCommand => GetInstance<RhinoCodeEditor.Commands.CodeSaveCommonLanguageBinaryCommand<IEditor>>();
    public virtual ICommand CodeOpenCompiledCommand => GetInstance<RhinoCodeEditor.Commands.CodeOpenCompiledCommand<IEditor>>();
    public virtual ICommand CodeOpenTracedCommand => GetInstance<RhinoCodeEditor.Commands.CodeOpenTracedCommand<IEditor>>();
    /// <summary>
    /// Unlike every property above, this method builds a new command on each call, closed over
    /// TEditor rather than IEditor. It passes the base class's m_editor field and the given help
    /// item, and it neither calls Register nor goes through GetInstance.
    /// </summary>
    public virtual ICommand GetHelpOpenOneInBrowserCommand(IHelpItem item) => new RhinoCodeEditor.Commands.HelpOpenOneInBrowserCommand<TEditor>(m_editor, item);

  }
}
