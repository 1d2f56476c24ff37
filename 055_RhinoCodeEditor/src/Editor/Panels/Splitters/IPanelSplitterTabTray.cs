/*
 * Names the two panels of a splitter, declares access to its tab tray bar, and defines a
 * parameterless splitter callback type.
 */
using RhinoCodeEditor.Controls;

namespace RhinoCodeEditor.Editor.Panels.Splitters
{
  enum PanelSplitterTabTray
  {
    Panel1,
    Panel2
  }

  interface IPanelSplitterTabTray
  {
    TabTray  TabTrayBar { get; }
  }

  delegate void PanelSplitterHandler();
}
