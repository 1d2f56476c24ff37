/*
 * A menu bar that applies a theme by calling UpdateTheme on each top-level item that implements
 * IThemeable. Other items are skipped, and deeper levels are reached only through items that pass
 * the call on.
 */
using System.Linq;

namespace RhinoCodeEditor.Menus {
    internal class CommandMenu : Eto.Forms.MenuBar, RhinoCodeEditor.UI.IThemeable
    {
        public virtual void UpdateTheme()
        {
            foreach (RhinoCodeEditor.UI.IThemeable item in Items.OfType<RhinoCodeEditor.UI.IThemeable>())
                item.UpdateTheme();
        }

        public CommandMenu() {}
    }
} // end of namespace RhinoCodeEditor.Menus
