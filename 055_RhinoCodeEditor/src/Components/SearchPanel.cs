/*
 * Two search panels built on the shared editor search base. The mini panel adds nothing. The main
 * panel adds a separator and an active-only toggle to its header, and both are visible only while
 * the editor has open codes.
 */
using Eto.Forms;

using RhinoCodeEditor.Aspects;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

internal class MiniSearchPanel : EditorSearchPanel
{
  public MiniSearchPanel()
  {
  }
}

internal class MainSearchPanel : EditorSearchPanel
{
  public MainSearchPanel()
  {
    m_header.RightTray.InsertSeparatorToTray(0)
      .VisibleBinding.BindDataContext((IEditor m) => m.Codes.HasCodes);

    var bt = new ToggleButton();
    bt.CommandBinding.BindDataContext((IMainEditor m) =>
      m.Commands.SearchToggleActiveOnlyCommand);
    bt.VisibleBinding.BindDataContext((IEditor m) => m.Codes.HasCodes);
    bt.ThemeBinding.Bind(this, t => t.Theme);

    m_header.RightTray.InsertToTray(0, bt);
  }
}
