
/*
 * Gives access to the tray tabs of a splitter.
 */
namespace RhinoCodeEditor.Components;

public interface ISplitterTray
{
  TrayTabs Tabs { get; }
}
