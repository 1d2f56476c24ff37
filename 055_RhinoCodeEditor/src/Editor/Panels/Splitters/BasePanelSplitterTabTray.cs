/*
 * Lets splitter code reach a panel's tab tray bar without knowing the concrete tray type; the
 * explicit interface member returns the typed TrayBar.
 */
using RhinoCodeEditor.Editor.Controls;
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Panels.Splitters
{
    internal interface IPanelSplitterTabTray
    {
        TabTray TabTrayBar { get; }
    }

    internal abstract class BasePanelSplitterTabTray<TTabTray> : EditorPanel, IPanelSplitterTabTray where TTabTray : TabTray
    {
        public abstract TTabTray TrayBar { get; }
        TabTray IPanelSplitterTabTray.TabTrayBar => TrayBar;
    }
}
