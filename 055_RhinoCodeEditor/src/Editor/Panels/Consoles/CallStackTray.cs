/*
 * Hosts the call stack view in a console tray and adds a lock-toggle button to its header. View
 * loads a code's debug controls into the view. OnDebugUpdated refreshes the view after a debug
 * update. Both methods then reapply the locked contexts and retitle the tray with the current item
 * count.
 */
using System;
using System.Collections.Generic;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution;
using RhinoCodeEditor.Debugger.Views;
using RhinoCodeEditor.Editor.Commands;
using Rhino.UI;

namespace RhinoCodeEditor.Editor.Panels.Consoles
{
    internal sealed class CallStackTray : BaseConsoleDebuggerTray<CallStackView>
    {
        public override ConsoleTray TrayType => ConsoleTray.CallStack;

        public CallStackTray(ICommands cmds, CodeEditorLaunchOptions options) :
            base(cmds, Localization.LocalizeString("Call Stack", 390), options, lockable: true)
        {
            // The separator goes in at index 0 first and the button at index 0 after it, so the
            // button ends up before the separator.
            m_header.LeftTray.InsertSeparatorToTray(0, scalable: true);
            m_header.LeftTray.InsertToTray(0,
                cmds.Find<ToggleLockingContextsCommand>().CreateButton(true), false);
        }

        public void RefreshLocksVisibility(bool showLocks) =>
            m_view.RefreshLocksVisibility(showLocks);

        public void View(Code code, IEnumerable<ContextIdentity> lockedContexts, bool showLocks)
        {
            ViewRun(code.DebugControls);
            DebugView.View(code, code.DebugControls);
            DebugView.RefreshLocks(lockedContexts, showLocks);
            ResetTitle();
        }

        public void OnDebugUpdated(Code code, IEnumerable<ContextIdentity> lockedContexts, bool showLocks)
        {
            DebugView.OnDebugUpdated(code, code.DebugControls);
            DebugView.RefreshLocks(lockedContexts, showLocks);
            ResetTitle();
        }

        /// <summary>
        /// Example: if the view holds 3 items, the format string "Call Stack ({0} Items)" becomes
        /// "Call Stack (3 Items)".
        /// </summary>
        private void ResetTitle() =>
            Title = string.Format(Localization.LocalizeString("Call Stack ({0} Items)", 751), DebugView.Count);
    }
}
