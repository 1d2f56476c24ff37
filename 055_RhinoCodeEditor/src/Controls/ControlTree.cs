/*
 * Configures a tree grid as a bare single-selection list with no header, border or grid lines,
 * whose row height follows its row padding.
 */
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Controls
{
  internal class ControlTree : BaseTreeGridView
  {
    #region fields..

    private Padding _padding = new Padding(0, 3);

    #endregion fields..

    #region constructor

    public ControlTree() : base()
    {
      ShowHeader = false;
      Border = BorderType.None;
      GridLines = GridLines.None;
      AllowMultipleSelection = false;
      AllowColumnReordering = false;
    }

    #endregion constructor

    #region properties..

    public Padding RowPadding
    {
      get => _padding;
      set
      {
        // Shifts RowHeight by the change in vertical padding: going from the default 6 (3 above
        // and 3 below) to Padding(0, 5) adds 4.
        RowHeight += value.Vertical - _padding.Vertical;
        _padding = value;
      }
    }

    #endregion properties..
  }
}
