using Rhino.Runtime.Code.Editor.Components;

namespace RhinoCodeEditor.Components;

public interface ISplitterTray
{
  TrayTabs Tabs { get; }
}
