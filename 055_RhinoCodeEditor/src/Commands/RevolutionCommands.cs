/*
 * Gives the script editor's terminal, problems, breakpoint, variable, call-stack and search-path
 * commands their localized labels, each class binding one identifier through CommandIdentity and
 * deriving from the same-named generic command in Rhino.Runtime.Code.Editor.Commands. Each
 * constructor sets Title and Description from Localization.LocalizeString, and each class
 * overrides GetErrorMessage to return a localized failure text. A few classes add more: the
 * terminal copy writes through Eto's clipboard, the exception-policy command supplies an id and
 * description for each of its three states, and three variable toggles swap their labels whenever
 * the model changes. The search-path commands take a language options object and hand it to their
 * base constructors.
 */
using RhinoCodeEditor.Aspects;
using Eto.Forms;
using Rhino.UI;
using Rhino.Runtime.Code.Editor.Commands;

namespace RhinoCodeEditor.Commands
{
    /// <summary>
    /// Copies the terminal contents to the clipboard under the "editor.copyTerminal" identifier;
    /// besides its labels, this subclass only decides how the text reaches the clipboard.
    /// </summary>
    [CommandIdentity("editor.copyTerminal")]
    public class TerminalCopyContentsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TerminalCopyContentsCommand<TEditor>
        where TEditor : IEditor
    {
        public TerminalCopyContentsCommand()
        {
            Title = Localization.LocalizeString("Copy to Clipboard", 138);
            Description = Localization.LocalizeString("Copy terminal contents to clipboard", 139);
        }

        /// <summary>
        /// CopyToClipboard is the override point for writing the text; setting Eto's shared
        /// Clipboard.Instance.Text replaces the clipboard's text content with the given string.
        /// </summary>
        protected override void CopyToClipboard(string text)
        {
            Eto.Forms.Clipboard.Instance.Text = text;
        }

        /// <summary>
        /// Localized message for a failed copy; it is looked up again on every call rather than
        /// cached, as in every GetErrorMessage override here.
        /// </summary>
        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Copying Terminal Contents", 807);
        }
    }

    /// <summary>
    /// Opens the source file referenced by a traceback line in the terminal; this subclass sets
    /// only its labels and error text.
    /// </summary>
    [CommandIdentity("editor.openTracebackSource")]
    public class TerminalOpenSourceCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TerminalOpenSourceCommand<TEditor>
        where TEditor : IEditor
    {
        public TerminalOpenSourceCommand()
        {
            Title = Localization.LocalizeString("Open Source File", 1478);
            Description = Localization.LocalizeString("Opens source file lined in traceback.", 1479);
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Opening Source File", 1480);
    }


    /// <summary>
    /// Resets the terminal font scale; only the labels and the failure message are defined here.
    /// </summary>
    [CommandIdentity("editor.resetTerminalZoom")]
    public class TerminalResetZoomCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.TerminalResetZoomCommand<TEditor> where TEditor : IEditor
    {
        public TerminalResetZoomCommand()
        {
            Title = Localization.LocalizeString("Reset Terminal Zoom", 598);
            Description = Localization.LocalizeString("Resets terminal font scale back to default", 599);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Setting Terminal Zoom", 808);
        }
    }

    /// <summary>
    /// Warnings and infos are toggled by two separate commands, each with its own identifier and
    /// its own labels and error text.
    /// </summary>
    [CommandIdentity("editor.toggleWarnings")]
    public class ProblemsToggleWarningsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProblemsToggleWarningsCommand<TEditor>
        where TEditor : IEditor
    {
        public ProblemsToggleWarningsCommand()
        {

            Title = Localization.LocalizeString("Toggle Warnings Messages", 728);
            Description = Localization.LocalizeString("Toggle warnings messages", 729);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Warnings", 730);
        }
    }



    /// <summary>
    /// Counterpart of the warnings toggle for info-level messages in the problems list.
    /// </summary>
    [CommandIdentity("editor.toggleInfos")]
    public class ProblemsToggleInfosCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.ProblemsToggleInfosCommand<TEditor>
        where TEditor : IEditor
    {
        public ProblemsToggleInfosCommand()
        {
            Title = Localization.LocalizeString("Toggle Info Messages", 731);
            Description = Localization.LocalizeString("Toggle info messages", 732);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Infos", 733);
        }
    }


    /// <summary>
    /// Cycles the debugger's pause-on-exception policy through three states, each with its own id
    /// and description but a shared title.
    /// </summary>
    [CommandIdentity("editor.switchPauseOnExceptionPolicy")]
    public class BreakpointsSwitchPauseOnExceptionPolicyCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.BreakpointsSwitchPauseOnExceptionPolicyCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Each state id extends the command's own identifier with a suffix, for example
        /// "editor.switchPauseOnExceptionPolicy" plus ".pauseOnAny"; the three ids must stay
        /// distinct for the three states to be told apart.
        /// </summary>
        const string PAUSE_ON_ANY_ID = "editor.switchPauseOnExceptionPolicy.pauseOnAny";
        const string PAUSE_ON_UNH_ID = "editor.switchPauseOnExceptionPolicy.pauseOnUnhandled";
        const string PAUSE_ON_NON_ID = "editor.switchPauseOnExceptionPolicy.pauseOnNone";

        public BreakpointsSwitchPauseOnExceptionPolicyCommand()
        {
            Title = Localization.LocalizeString("Toggle Pause-On-Exception Policy", 734);
            Description = Localization.LocalizeString("Toggle handling pause on exceptions in debugger", 737);
        }

        /// <summary>
        /// The base's "Uncaught" accessor maps to the ".pauseOnUnhandled" id, so the two words
        /// refer to the same state here.
        /// </summary>
        protected override string GetPauseOnAnyId() { return PAUSE_ON_ANY_ID; }
        protected override string GetPauseOnUncaughtId() { return PAUSE_ON_UNH_ID; } 
        protected override string GetPauseOnNoneId() { return PAUSE_ON_NON_ID; } 

        /// <summary>
        /// All three title overrides return the constructor's Title, so the states differ only in
        /// id and description.
        /// </summary>
        protected override string GetPauseOnAnyTitle()
        {
            return Title;
        }

        protected override string GetPauseOnUncaughtTitle()
        {
            return Title;
        }

        protected override string GetPauseOnNoneTitle()
        {
            return Title;
        }

        /// <summary>
        /// The descriptions spell out the click cycle: Any moves to None ("skip exceptions"), None
        /// moves to Unhandled, and Unhandled moves back to Any. Starting from Unhandled, which text
        /// 739 calls the default, two clicks pass through Any and then None.
        /// </summary>
        protected override string GetPauseOnAnyDescription()
        {
            return Localization.LocalizeString("Pausing on Any exception, handled or not. Click to skip exceptions.", 738);
        }

        protected override string GetPauseOnUncaughtDescription()
        {
            return Localization.LocalizeString("Pausing on Unhandled exceptions. Handled exceptions are ignored (default). Click to pause on any exception.", 739);
        }

        protected override string GetPauseOnNoneDescription()
        {
            return Localization.LocalizeString("Not pausing on any exceptions. Click to pause on unhandled exceptions.", 740);
        }


        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Pause-On-Exception Policy", 741);
        }
    }

    /// <summary>
    /// Enables or disables all breakpoints together; the labels and error text are defined here.
    /// </summary>
    [CommandIdentity("editor.toggleBreakpoints")]
    public class BreakpointsToggleCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.BreakpointsToggleCommand<TEditor>
        where TEditor : IEditor
    {
        public BreakpointsToggleCommand()
        {
            Title = Localization.LocalizeString("Toggle Breakpoints", 1444);
            Description = Localization.LocalizeString("Enable/disable all breakpoints", 1445);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Breakpoints", 748);
        }
    }

    /// <summary>
    /// Shows or hides each breakpoint's script source line in the breakpoints list.
    /// </summary>
    [CommandIdentity("editor.toggleBreakpointLines")]
    public class BreakpointsToggleShowLinesCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.BreakpointsToggleShowLinesCommand<TEditor>
        where TEditor : IEditor
    {
        public BreakpointsToggleShowLinesCommand()
        {
            Title = Localization.LocalizeString("Toggle Breakpoint Source Lines", 749);
            Description = Localization.LocalizeString("Toggle showing or hiding script source line for each breakpoint", 750);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Breakpoint Source Lines", 754);
        }
    }

    /// <summary>
    /// Removes every breakpoint; the title reads "Remove Breakpoints" while the error text speaks
    /// of clearing them.
    /// </summary>
    [CommandIdentity("editor.clearBreakpoints")]
    public class BreakpointsClearCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.BreakpointsClearCommand<TEditor>
        where TEditor : IEditor
    {
        public BreakpointsClearCommand()
        {
            Title = Localization.LocalizeString("Remove Breakpoints", 755);
            Description = Localization.LocalizeString("Remove all breakpoints", 756);
        }
        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Clearing Breakpoints", 757);
        }
    }



    /// <summary>
    /// Shows or hides type names in the variables panel.
    /// </summary>
    [CommandIdentity("editor.toggleShowVarTypes")]
    public class VariablesToggleShowTypesCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.VariablesToggleShowTypesCommand<TEditor>
        where TEditor : IEditor
    {
        public VariablesToggleShowTypesCommand()
        {
            Title = Localization.LocalizeString("Toggle Variable Types", 758);
            Description = Localization.LocalizeString("Show/hide types in variables panel", 759);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Variable Type", 760);
        }
    }

    /// <summary>
    /// Switches variable types between short names and names with namespaces, keeping Title and
    /// Description in step with the base's Mode flag.
    /// </summary>
    [CommandIdentity("editor.toggleShowVarFullTypes")]
    public class VariablesToggleShowFullTypesCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.VariablesToggleShowFullTypesCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// The two label pairs are localized once in the constructor, so OnModelChanged only
        /// chooses between stored strings; the fields are protected, so subclasses can read or
        /// replace them.
        /// </summary>
        protected string m_defaultTitle;
        protected string m_defaultDesc;
        protected string m_toggledTitle;
        protected string m_toggledDesc;

        public VariablesToggleShowFullTypesCommand()
        {
            m_defaultTitle = Localization.LocalizeString("Toggle Variable Types With Namespace", 761);
            m_defaultDesc = Localization.LocalizeString("Showing short types. Click to show types with namespaces.", 794);
            m_toggledTitle = Localization.LocalizeString("Toggle Variable Types Without Namespace", 795);
            m_toggledDesc = Localization.LocalizeString("Showing types with namespaces. Click to show short types.", 797);

            // Starts with the default pair, the same labels OnModelChanged picks when Mode is
            // false.
            Title = m_defaultTitle;
            Description = m_defaultDesc;
        }

        /// <summary>
        /// Base handling runs first, and then Mode chooses the labels. With Mode true the title
        /// becomes "Toggle Variable Types Without Namespace"; with Mode false it becomes "Toggle
        /// Variable Types With Namespace".
        /// </summary>
        protected override void OnModelChanged()
        {
            base.OnModelChanged();

            // Title and Description both come from the same Mode test, so they always describe the
            // same state.
            Title = Mode ? m_toggledTitle : m_defaultTitle;
            Description = Mode ? m_toggledDesc : m_defaultDesc;
        }


        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Variable Type", 798);
        }
    }

    /// <summary>
    /// Chooses whether a variable's type column shows the type of its current value or its declared
    /// type, with labels that follow Mode.
    /// </summary>
    [CommandIdentity("editor.toggleShowVarSlotTypes")]
    public class VariablesToggleShowSlotTypesCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.VariablesToggleShowSlotTypesCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Label pairs localized once; the default pair describes showing the assigned value's
        /// type, and the toggled pair describes showing the variable's own type.
        /// </summary>
        protected string m_defaultTitle;
        protected string m_defaultDesc;
        protected string m_toggledTitle;
        protected string m_toggledDesc;

        public VariablesToggleShowSlotTypesCommand()
        {
            m_defaultTitle = Localization.LocalizeString("Show Variable Types", 801);
            m_defaultDesc = Localization.LocalizeString("Showing type of currently assigned value. Click to show type of variable, if typed.", 819);
            m_toggledTitle = Localization.LocalizeString("Show Variable Value Type", 829);
            m_toggledDesc = Localization.LocalizeString("Showing type of variable. Click to show type of currently assigned value, if any.", 836);

            // Initial labels match what OnModelChanged gives when Mode is false.
            Title = m_defaultTitle;
            Description = m_defaultDesc;
        }

        /// <summary>
        /// Runs the base handling and then maps Mode to labels: true gives "Show Variable Value
        /// Type" with the variable-type description, and false gives "Show Variable Types" with the
        /// value-type description.
        /// </summary>
        protected override void OnModelChanged()
        {
            base.OnModelChanged();

            Title = Mode ? m_toggledTitle : m_defaultTitle;
            Description = Mode ? m_toggledDesc : m_defaultDesc;
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Variable Type", 837);
        }
    }

    /// <summary>
    /// Shows or hides non-public variables in the variables panel.
    /// </summary>
    [CommandIdentity("editor.togglePrivateScopeVars")]
    public class VariablesToggleIncludePrivateScopeCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.VariablesToggleIncludePrivateScopeCommand<TEditor>
        where TEditor : IEditor
    {
        public VariablesToggleIncludePrivateScopeCommand()
        {
            Title = Localization.LocalizeString("Toggle Non-Public Variables", 853);
            Description = Localization.LocalizeString("Toggle visibility of non-public variables", 854);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Non-Public Variables", 873);
        }
    }


    /// <summary>
    /// Chooses between listing a collection's members and enumerating its elements, with labels
    /// that follow Mode.
    /// </summary>
    [CommandIdentity("editor.toggleShowSequenceItems")]
    public class VariablesToggleShowSequenceItemsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.VariablesToggleShowSequenceItemsCommand<TEditor>
        where TEditor : IEditor
    {
        /// <summary>
        /// Default pair offers enumeration while members are shown; toggled pair offers members
        /// while elements are enumerated.
        /// </summary>
        protected string m_defaultTitle;
        protected string m_defaultDesc;
        protected string m_toggledTitle;
        protected string m_toggledDesc;

        public VariablesToggleShowSequenceItemsCommand()
        {
            m_defaultTitle = Localization.LocalizeString("Enumerate Collection Elements", 1521);
            m_defaultDesc = Localization.LocalizeString("Showing collection members. Click to enumerate elements. Enumerated collections are marked with '{...}' symbol.", 1522);
            m_toggledTitle = Localization.LocalizeString("Show Collection Members", 1523);
            m_toggledDesc = Localization.LocalizeString("Enumerating collection elements. Enumerated collections are marked with '{...}' symbol. Click to show collection members.", 1524);

            // Unlike the other two Mode-driven commands, this one starts with the toggled pair,
            // the labels OnModelChanged picks when Mode is true; until the first model change the
            // title reads "Show Collection Members".
            Title = m_toggledTitle;
            Description = m_toggledDesc;
        }

        /// <summary>
        /// After the base handling, Mode true keeps "Show Collection Members" with the enumerating
        /// description, and Mode false switches to "Enumerate Collection Elements".
        /// </summary>
        protected override void OnModelChanged()
        {
            base.OnModelChanged();

            Title = Mode ? m_toggledTitle : m_defaultTitle;
            Description = Mode ? m_toggledDesc : m_defaultDesc;
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Collection Elements", 1525);
        }
    }

    /// <summary>
    /// Limits the variables panel to pinned variables, or lifts that limit.
    /// </summary>
    [CommandIdentity("editor.togglePinnedVars")]
    public class VariablesToggleIncludePinnedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.VariablesToggleIncludePinnedCommand<TEditor>
        where TEditor : IEditor
    {
        public VariablesToggleIncludePinnedCommand()
        {
            Title = Localization.LocalizeString("Toggle Pinned Variables Only", 889);
            Description = Localization.LocalizeString("Toggle visibility of only pinned variables", 890);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Pinned Variables", 891);
        }
    }

    /// <summary>
    /// Collapses every expanded variable node in the variables panel.
    /// </summary>
    [CommandIdentity("editor.collapseVariables")]
    public class VariablesCollapseCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.VariablesCollapseCommand<TEditor>
        where TEditor : IEditor
    {
        public VariablesCollapseCommand()
        {
            Title = Localization.LocalizeString("Collapse Variables", 892);
            Description = Localization.LocalizeString("Collapse expanded variables", 893);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Collapsing Variables", 894);
        }
    }


    /// <summary>
    /// Marked CommandExposure.Hidden; clears the variables filter so that all variables show again.
    /// </summary>
    [CommandIdentity("editor.variablesClearSearch", Rhino.Runtime.Code.Editor.Commands.CommandExposure.Hidden)]
    public class VariablesClearSearchCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.VariablesClearSearchCommand<TEditor>
        where TEditor : IEditor
    {
        public VariablesClearSearchCommand()
        {
            Title = Localization.LocalizeString("Show All Variables", 895);
            Description = Localization.LocalizeString("Clear variables filter and show all variables", 896);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Searching Variables", 897);
        }
    }

    /// <summary>
    /// Unpins every pinned variable; the error text names unpinning as the failed action.
    /// </summary>
    [CommandIdentity("editor.variablesClearPinned")]
    public class VariablesClearPinnedCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.VariablesClearPinnedCommand<TEditor>
        where TEditor : IEditor
    {
        public VariablesClearPinnedCommand()
        {
            Title = Localization.LocalizeString("Unpin All Variables", 898);
            Description = Localization.LocalizeString("Unpin all pinned variables", 899);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Unpinning Variables", 900);
        }
    }


    /// <summary>
    /// Shows or hides the locks used to follow specific runs in the debugger's call stack.
    /// </summary>
    [CommandIdentity("editor.toggleShowContextLocks")]
    public class CallStackToggleLockingContextsCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CallStackToggleLockingContextsCommand<TEditor> 
        where TEditor : IEditor
    {
        public CallStackToggleLockingContextsCommand()
        {
            Title = Localization.LocalizeString("Toggle Follow Locks", 735);
            Description = Localization.LocalizeString("Toggle locks that allow following specific runs in debugger", 736);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Toggling Lock", 752);
        }
    }

    /// <summary>
    /// Hidden command that selects the previous frame of a paused thread's call stack.
    /// </summary>
    [CommandIdentity("editor.callstackPrevFrame", Rhino.Runtime.Code.Editor.Commands.CommandExposure.Hidden)]
    public class CallStackPrevFrameCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CallStackPrevFrameCommand<TEditor> 
        where TEditor : IEditor
    {
        public CallStackPrevFrameCommand()
        {
            Title = Localization.LocalizeString("Previous Frame", 901);
            Description = Localization.LocalizeString("Select previous call stack frame on paused thread", 902);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Selecting Previous Frame", 903);
        }
    }

    /// <summary>
    /// Hidden counterpart that selects the next frame on the paused thread.
    /// </summary>
    [CommandIdentity("editor.callstackNextFrame", Rhino.Runtime.Code.Editor.Commands.CommandExposure.Hidden)]
    public class CallStackNextFrameCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CallStackNextFrameCommand<TEditor>
        where TEditor : IEditor
    {
        public CallStackNextFrameCommand()
        {
            Title = Localization.LocalizeString("Next Frame", 904);
            Description = Localization.LocalizeString("Select next call stack frame on paused thread", 905);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Selecting Next Frame", 906);
        }
    }

    /// <summary>
    /// Collapses every expanded call stack frame.
    /// </summary>
    [CommandIdentity("editor.collapseCallStack")]
    public class CallStackCollapseCommand<TEditor> : Rhino.Runtime.Code.Editor.Commands.CallStackCollapseCommand<TEditor>
        where TEditor : IEditor
    {
        public CallStackCollapseCommand()
        {
            Title = Localization.LocalizeString("Collapse Call Stack", 907);
            Description = Localization.LocalizeString("Collapse expanded call stack frames", 908);
        }

        protected override string GetErrorMessage()
        {
            return Localization.LocalizeString("Error Collapsing Call Stack", 909);
        }
    }


    #region search path commands


    /// <summary>
    /// Adds an entry to a language's module search paths. Its base is bound to Eto's Window type,
    /// it implements IWindowCommand, and it is hidden from general command listings.
    /// </summary>
    [CommandIdentity("editor.optionsAddSearchPath", CommandExposure.Hidden)]
    public class OptionsAddSearchPathCommand<TEditor, TOptions> : Rhino.Runtime.Code.Editor.Commands.OptionsAddSearchPathCommand<Window, TOptions>, IWindowCommand
        where TEditor : IEditor
        where TOptions : IEditorLanguageOptions

    {
        /// <summary>
        /// Passes null as the base's first constructor argument and passes the language options
        /// through unchanged; Title and Description share the same English text under different
        /// localization keys.
        /// </summary>
        public OptionsAddSearchPathCommand(TOptions options) : base(null, options)
        {
            Title = Localization.LocalizeString("Add New Search Path", 910);
            Description = Localization.LocalizeString("Add New Search Path", 911);
        }


        /// <summary>
        /// Returns the storage-site theme from UI.ThemeRegistry.Service each time it is asked, so
        /// the current theme service decides the styling.
        /// </summary>
        protected override Rhino.Runtime.Code.Storage.StorageSiteTheme GetStorageSiteTheme()
            => UI.ThemeRegistry.Service.GetStorageSiteTheme();

        /// <summary>
        /// Prompt text shown when a module search path location is being chosen.
        /// </summary>
        protected override string GetSiteOpenPrompt()
            => Localization.LocalizeString("Select Module Search Path", 912);

        protected override string GetErrorMessage()
            => Localization.LocalizeString("Error Adding Search Path", 925);

    }

    /// <summary>
    /// Removes a path from the options' search path list; like the other path commands it is hidden
    /// and takes the options object in its constructor.
    /// </summary>
    [CommandIdentity("editor.optionsRemoveSearchPath", CommandExposure.Hidden)]
    public class OptionsRemoveSearchPathCommand<TEditor, TOptions> : Rhino.Runtime.Code.Editor.Commands.OptionsRemoveSearchPathCommand<TOptions>
        where TEditor : IEditor
        where TOptions : IEditorLanguageOptions

    {
        public OptionsRemoveSearchPathCommand(TOptions options) : base(options)
        {
            Title = Localization.LocalizeString("Remove Path", 926);
            Description = Localization.LocalizeString("Remove Path", 927);
        }

        protected override string GetErrorMessage()
            => Localization.LocalizeString("Error Removing Search Path", 928);
    }



    /// <summary>
    /// Moves the selected path one place up. Its description says that paths higher in the list are
    /// searched earlier, so this order decides which module location is found first.
    /// </summary>
    [CommandIdentity("editor.optionsMoveSearchPathUp", CommandExposure.Hidden)]
    public class OptionsMoveSearchPathUpCommand<TEditor, TOptions> : Rhino.Runtime.Code.Editor.Commands.OptionsMoveSearchPathUpCommand<TOptions>
        where TEditor : IEditor
        where TOptions : IEditorLanguageOptions

    {
        public OptionsMoveSearchPathUpCommand(TOptions options) : base(options)
        {
            Title = Localization.LocalizeString("Move Selected Path Up", 929);
            Description = Localization.LocalizeString("Move Selected Path Up (searched earlier)", 930);
        }

        protected override string GetErrorMessage()
            => Localization.LocalizeString("Error Moving Search Path", 931);
    }

    /// <summary>
    /// Mirror of the move-up command: the selected path moves one place down and, per its
    /// description, is searched later.
    /// </summary>
    [CommandIdentity("editor.optionsMoveSearchPathDown", CommandExposure.Hidden)]
    public class OptionsMoveSearchPathDownCommand<TEditor, TOptions> : Rhino.Runtime.Code.Editor.Commands.OptionsMoveSearchPathDownCommand<TOptions>
        where TEditor : IEditor
        where TOptions : IEditorLanguageOptions

    {
        public OptionsMoveSearchPathDownCommand(TOptions options) : base(options)
        {
            Title = Localization.LocalizeString("Move Selected Path Down", 932);
            Description = Localization.LocalizeString("Move Selected Path Down (searched later)", 933);
        }

        protected override string GetErrorMessage()
            => Localization.LocalizeString("Error Moving Search Path", 934);
    }

    #endregion
}
