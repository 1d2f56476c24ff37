/*
 * Defines the command that shows or hides the console, plus one command for each browser tray and
 * console tray. Each Bind override calls the base and then registers OnModelChanged for the editor
 * properties that matter to it. OnModelChanged then recomputes Mode and CanExecute from the
 * editor's current state. The tray commands choose their tray through the base constructor
 * argument. Several console tray commands narrow the base's CanExecute with a condition of their
 * own, such as a runnable current script or debugging support.
 */
using RhinoCodeEditor.Aspects;

using Eto.Forms;

using Rhino.Runtime.Code.Editor;
using Rhino.Runtime.Code.Editor.Commands;
using Rhino.UI;

using System.Threading;
using System.Threading.Tasks;
using IEditor = RhinoCodeEditor.Aspects.IEditor;

namespace RhinoCodeEditor.Commands
{
    [CommandIdentity("editor.toggleConsole", CommandExposure.Public)]
    public class ToggleConsoleCommand<TEditor> : EditorToggleCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// Switch writes ShowConsole and OnModelChanged reads it back into Mode, so the toggle
        /// follows the editor even when ShowConsole changes elsewhere.
        /// </summary>
        public ToggleConsoleCommand() : base(true)
        {
            Title = Localization.LocalizeString("Toggle Console", 134);
            Description = Localization.LocalizeString("Toggle console tray", 126);
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor, "ShowConsole");
            // HasCodes, HasCard and IsViewing are bound as well, so a change to any of them
            // recomputes the state. OnModelChanged does not read HasCard itself.
            Bind(OnModelChanged, editor.Codes, "HasCodes");
            Bind(OnModelChanged, editor.HelpCard, "HasCard");
            Bind(OnModelChanged, editor.Preview, "IsViewing");
        }

        public override Task Switch(bool mode, CancellationToken token)
        {
            m_editor.ShowConsole = mode;
            return Task.CompletedTask;
        }

        protected virtual void OnModelChanged()
        {
            Mode = m_editor.ShowConsole;
            // The console is available while Codes.HasCodes or Preview.IsViewing is true. With no
            // codes but a preview showing, CanExecute is true; with neither, it is false, and Mode
            // still mirrors ShowConsole.
            CanExecute = m_editor.Codes.HasCodes || m_editor.Preview.IsViewing;
        }

        protected override string GetErrorMessage() => Localization.LocalizeString("Error Toggling Browser", 682);
    }

    [CommandIdentity("editor.toggleSearchTray", CommandExposure.Public)]
    public class ToggleSearchTrayCommand<TEditor> : BrowserTrayToggleCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// BrowserTray.Search tells the base which browser tray this command toggles; no Bind
        /// override or shortcut is added.
        /// </summary>
        public ToggleSearchTrayCommand() : base(BrowserTray.Search)
        {
            Title = Localization.LocalizeString("Toggle Search Panel", 122);
            Description = Localization.LocalizeString("Toggle visibility of search panel", 698);
        }
    }

    [CommandIdentity("editor.toggleHelpTray", CommandExposure.Public)]
    public class ToggleHelpTrayCommand<TEditor> : BrowserTrayToggleCommand<TEditor> where TEditor : IEditor
    {
        /// <summary>
        /// Works like the search tray command, with BrowserTray.Help selecting the tray.
        /// </summary>
        public ToggleHelpTrayCommand() : base(BrowserTray.Help)
        {
            Title = Localization.LocalizeString("Toggle Help Panel", 39);
            Description = Localization.LocalizeString("Toggle visibility of help panel", 751);
        }
    }

    [CommandIdentity("editor.toggleTerminalTray", CommandExposure.Public)]
    public class ToggleTerminalTrayCommand<TEditor> : ConsoleTrayToggleCommand<TEditor> where TEditor : IEditor
    {
        public Keys Shortcut { get; }

        public ToggleTerminalTrayCommand() : base(ConsoleTray.Terminal)
        {
            // Control is used directly instead of UI.Extensions.Modifier, so this shortcut does
            // not follow that modifier.
            Shortcut = Eto.Forms.Keys.Control | Eto.Forms.Keys.Grave;

            Title = Localization.LocalizeString("Toggle Terminal Tray", 142);
            Description = Localization.LocalizeString("Toggle terminal tray", 143);
            Keys = new ShortKeys(Shortcut, false);
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Current is bound so that switching the current script re-evaluates whether the
            // terminal tray can be used.
            Bind(OnModelChanged, editor.Codes, "Current");
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            // The base handler runs first, and its CanExecute is then narrowed to a current code
            // that can run. When Codes.Current is null, ?. yields null and ?? false turns it into
            // false, whatever the base allowed.
            CanExecute = base.CanExecute && (m_editor.Codes.Current?.Code.CanRun ?? false);
        }
    }

    [CommandIdentity("editor.toggleProblemsTray", CommandExposure.Public)]
    public class ToggleProblemsTrayCommand<TEditor> : ConsoleTrayToggleCommand<TEditor> where TEditor : IEditor
    {
        public ToggleProblemsTrayCommand() : base(ConsoleTray.Diagnostics)
        {
            Title = Localization.LocalizeString("Toggle Problems Tray", 140);
            Description = Localization.LocalizeString("Toggle problems tray", 141);
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // There is no OnModelChanged override here, so a change of the current script only
            // reruns the base handler.
            Bind(OnModelChanged, editor.Codes, "Current");
        }
    }

    [CommandIdentity("editor.toggleBreakpointsTray", CommandExposure.Public)]
    public class ToggleDebuggerBreakpointsTrayCommand<TEditor> : ConsoleTrayToggleCommand<TEditor> where TEditor : IEditor
    {
        public ToggleDebuggerBreakpointsTrayCommand() : base(ConsoleTray.Breakpoints)
        {
            Title = Localization.LocalizeString("Toggle Breakpoints Tray", 127);
            Description = Localization.LocalizeString("Toggle breakpoints tray", 128);
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // CanTrace is bound so the breakpoints tray is re-evaluated when that flag changes.
            Bind(OnModelChanged, editor.Codes, "CanTrace");
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            // Enabled only when the base allows it and Codes.CanTrace is true.
            CanExecute = base.CanExecute && m_editor.Codes.CanTrace;
        }
    }

    [CommandIdentity("editor.toggleVariablesTray", CommandExposure.Public)]
    public class ToggleDebuggerVariablesTrayCommand<TEditor> : ConsoleTrayToggleCommand<TEditor> where TEditor : IEditor
    {
        public ToggleDebuggerVariablesTrayCommand() : base(ConsoleTray.Variables)
        {
            Title = Localization.LocalizeString("Toggle Variables Tray", 131);
            Description = Localization.LocalizeString("Toggle variables tray", 132);
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // CanDebug is bound because it gates this tray below.
            Bind(OnModelChanged, editor.Codes, "CanDebug");
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            CanExecute = base.CanExecute && m_editor.Codes.CanDebug;
        }
    }

    [CommandIdentity("editor.toggleCallStackTray", CommandExposure.Public)]
    public class ToggleDebuggerCallStackTrayCommand<TEditor> : ConsoleTrayToggleCommand<TEditor> where TEditor : IEditor
    {
        public ToggleDebuggerCallStackTrayCommand() : base(ConsoleTray.CallStack)
        {
            Title = Localization.LocalizeString("Toggle Call Stack Tray", 129);
            Description = Localization.LocalizeString("Toggle call stack tray", 130);
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            // Uses the same CanDebug condition as the variables tray command.
            Bind(OnModelChanged, editor.Codes, "CanDebug");
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            CanExecute = base.CanExecute && m_editor.Codes.CanDebug;
        }
    }

    [CommandIdentity("editor.toggleHelpCardTray", CommandExposure.Public)]
    public class ToggleHelpCardTrayCommand<TEditor> : ConsoleTrayToggleCommand<TEditor> where TEditor : IEditor
    {
        public ToggleHelpCardTrayCommand() : base(ConsoleTray.HelpCard)
        {
            Title = Localization.LocalizeString("Toggle Help Card Tray", 529);
            Description = Localization.LocalizeString("Toggle help tray that shows info on selected help item", 600);
        }

        public override void Bind(TEditor editor)
        {
            base.Bind(editor);
            Bind(OnModelChanged, editor.HelpCard, "HasCard");
        }

        protected override void OnModelChanged()
        {
            base.OnModelChanged();
            // Unlike the other console tray overrides, this replaces the base's CanExecute rather
            // than combining with it. It is true only when Codes.HasCodes and HelpCard.HasCard are
            // both true, and only HasCard is bound in this class.
            CanExecute = m_editor.Codes.HasCodes && m_editor.HelpCard.HasCard;
        }
    }
}
