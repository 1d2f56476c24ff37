/*
 * Shows a tab panel's content in a borderless, non-focusable, always-on-top window. The window
 * takes its size from a DropDownContent built for the panel and opens 2 units below the panel's
 * bottom-left corner, converted to screen coordinates.
 */
#region Using directives

using Eto.Forms;

using Grasshopper.Extensions;

#endregion

namespace Grasshopper.UI.TabbedPanel
{
    /// <summary>
    /// The dropdown of a tab panel.
    /// </summary>
    internal sealed class TabPanelDropdown : Form
    {
        #region Constructors

        public TabPanelDropdown(TabControl control, TabPanel panel)
        {
            Panel = panel;

            Padding = 0;
            Topmost = true;
            CanFocus = false;
            Resizable = false;
            Minimizable = false;
            Maximizable = false;
            ShowActivated = false;
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.None;

            var content = new DropDownContent(control, panel);
            ClientSize = content.ClientSize;
            Content = content;
            Location = control.PointToScreen(panel.Bounds.BottomLeft).ToPoint().Move(0, 2);

            
        }

        #endregion

        #region Public properties

        public TabPanel Panel { get; }
        
        #endregion
    }
}
