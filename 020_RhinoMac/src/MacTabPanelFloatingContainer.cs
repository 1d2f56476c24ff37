/*
 * A borderless floating window, absent from the taskbar and not activated when shown, whose close
 * requests are cancelled so it only hides and can be shown again.
 */
using Eto.Forms;
using System.ComponentModel;

namespace RhinoMac
{
    class MacTabPanelFloatingContainer : FloatingForm
    {
        public MacTabPanelFloatingContainer()
        {
            WindowStyle = WindowStyle.None;
            ShowInTaskbar = false;
            ShowActivated = false;
            CanFocus = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            e.Cancel = true;
            Visible = false;
        }
    }
}
