/*
 * A submenu that passes UpdateTheme to each direct child that implements IThemeable, so theme
 * changes reach nested menus through chains of these submenus.
 */
using System.Linq;

namespace RhinoCodeEditor.Menus {
    internal class CommandSubMenu : Eto.Forms.SubMenuItem, RhinoCodeEditor.UI.IThemeable
    {
        public void UpdateTheme()
        {
            foreach (RhinoCodeEditor.UI.IThemeable item in Items.OfType<RhinoCodeEditor.UI.IThemeable>())
                item.UpdateTheme();
        }

        public CommandSubMenu() {}
    }
} // end of namespace RhinoCodeEditor.Menus
