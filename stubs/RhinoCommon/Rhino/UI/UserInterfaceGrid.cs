// Stand-in for the host SDK: Rhino.UI.UserInterfaceGrid, a grid of viewport controls. It keeps its
// children and their layout settings; nothing is drawn.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Rhino.UI
{
  public class UserInterfaceGrid : UserInterfaceControl
  {
    readonly List<UserInterfaceControl> m_children = new List<UserInterfaceControl>();
    readonly Dictionary<int, int> m_column_spans = new Dictionary<int, int>();
    readonly HashSet<int> m_separated_rows = new HashSet<int>();
    readonly Dictionary<int, (ControlHorizontalAlignment, ControlVerticalAlignment)> m_column_alignment = new Dictionary<int, (ControlHorizontalAlignment, ControlVerticalAlignment)>();

    public UserInterfaceGrid(int columnCount)
    {
      ColumnCount = columnCount;
    }

    public int ColumnCount { get; }
    public int ChildCount => m_children.Count;

    public Color BackgroundColor { get; set; }
    public Color BorderColor { get; set; }
    public int BorderThickness { get; set; }
    public int CornerRadius { get; set; }
    public double RowSpacing { get; set; }
    public double ColumnSpacing { get; set; }
    public Color RowSeparatorColor { get; set; }
    public bool BackgroundClaimsMouse { get; set; }
    public double Padding { get; private set; }

    public void SetPadding(double padding) => Padding = padding;

    /// <summary>
    /// Adding a child does not register it, and the grid passes no mouse events down, so a child
    /// gets RaiseMouse* events only if it is registered itself.
    /// </summary>
    public void AddChild(UserInterfaceControl child)
    {
      m_children.Add(child);
      if (child is UserInterfaceRadioButton radio)
        radio.Parent = this;
    }

    public UserInterfaceLabel AddLabel(string text)
    {
      var label = new UserInterfaceLabel(text);
      AddChild(label);
      return label;
    }

    public void SetChildColumnSpan(int childIndex, int columnSpan) => m_column_spans[childIndex] = columnSpan;

    public void SetColumnContentAlignment(int column, ControlHorizontalAlignment horizontal, ControlVerticalAlignment vertical) =>
      m_column_alignment[column] = (horizontal, vertical);

    public void EnableRowSeparatorBelowRow(int row, bool enable)
    {
      if (enable)
        m_separated_rows.Add(row);
      else
        m_separated_rows.Remove(row);
    }

    internal void UncheckOtherRadioButtons(UserInterfaceRadioButton checkedButton)
    {
      foreach (var radio in m_children.OfType<UserInterfaceRadioButton>().Where(r => r != checkedButton))
        radio.Checked = false;
    }
  }
}
