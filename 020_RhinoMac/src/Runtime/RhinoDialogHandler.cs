/*
 * Extends the Eto Mac dialog handler so a dialog can run in a document's semi-modal message loop
 * instead of the standard modal session. ShowModal picks the path from IsSemiModal, and that path
 * needs Document set because its serial number goes to the native loop. The running session is
 * kept in a field so closing can stop it and RestartModal can restart it.
 */
using AppKit;
using Eto.Mac.Forms;
using ObjCRuntime;
using Rhino;
using Rhino.UI;
using System;
using Eto.Forms;

namespace RhinoMac.Runtime
{
    partial class RhinoDialogHandler : DialogHandler
    {
        /// <summary>
        /// Session of the latest semi-modal run; while it is null, RestartModal defers to the base
        /// handler and closing stops nothing.
        /// </summary>
        RhinoModalEventArgs m_rhino_session;

        public bool IsSemiModal { get; set; } = false;
        public RhinoDoc Document { get; set; } = null;

        public override void ShowModal()
        {
            if (IsSemiModal)
            {
                ShowSemiModal();
            }
            else
            {
                base.ShowModal();
            }
        }

        /// <summary>
        /// Runs the dialog in the document's semi-modal loop: as a sheet of its owner when it is shown
        /// attached, else as a modal window. Closing the dialog stops the loop.
        /// </summary>
        void ShowSemiModal()
        {
            Widget.Closed += RhinoHandleClosed;
            if (Widget.DisplayMode.HasFlag(DialogDisplayMode.Attached) && Control.OwnerWindow != null)
                RhinoRunSheet();
            else
                RhinoRun();
        }

        /// <summary>
        /// Restarts the active semi-modal session with the action and reports success; without one,
        /// the base handler decides.
        /// </summary>
        public override bool RestartModal(Action action)
        {
            if (m_rhino_session != null)
            {
                m_rhino_session.Restart(action);
                return true;
            }
            return base.RestartModal(action);
        }

        void RhinoHandleClosed(object sender, EventArgs e)
        {
            if (m_rhino_session != null)
            {
                m_rhino_session.Stop();
            }
            // Each semi-modal show subscribes again, so without this unsubscribe a reopened dialog
            // would run this handler once per earlier show.
            Widget.Closed -= RhinoHandleClosed;
        }

        private void RhinoRunSheet()
        {
            NSWindow sheetWindow = Control.OwnerWindow;
            uint doc_serial_number = Document.RuntimeSerialNumber;
            m_rhino_session = new RhinoModalEventArgs(doc_serial_number, Widget, Control, true, true);
            m_rhino_session.CanRestart = true;
            m_rhino_session.RunSheet(sheetWindow);
        }

        void RhinoRun()
        {
            uint doc_serial_number = Document.RuntimeSerialNumber;
            m_rhino_session = new RhinoModalEventArgs(doc_serial_number, Widget, Control, true, false);
            m_rhino_session.CanRestart = true;
            m_rhino_session.RunModal();
        }

        class RhinoModalEventArgs : ModalEventArgs
        {
            public RhinoModalEventArgs(uint doc_serial_number, Eto.Forms.Window window, NSWindow nativeWindow, bool isModal = false, bool isSheet = false)
                : base(window, nativeWindow, isModal, isSheet)
            {
                DocumentSerialNumber = doc_serial_number;
            }

            /// <summary>
            /// Blocks in the native semi-modal loop for the document's serial number and window
            /// handle, then stops the AppKit modal session that was started around it.
            /// </summary>
            protected override bool RunSessionInternal()
            {
                NativeHandle handle = NativeWindow.Handle;
                UnsafeNativeMethods.RUI_ShowSemiModalMessageLoop(DocumentSerialNumber, handle);
                NSApplication.SharedApplication.StopModal();
                return false;
            }

            public uint DocumentSerialNumber { get; private set; }
        }
    }
}
