/*
 * Borderless single-selection grid without a header or grid lines, whose row height follows its
 * row padding.
 */
using Eto.Drawing;
using Eto.Forms;

namespace RhinoCodeEditor.Components;

public class ControlGrid : BaseGridView
{
    public Padding RowPadding
    {
        get => m_rowPadding;
        set
        {
            if (m_rowPadding == value) return;
            // Shifts RowHeight by the change in vertical padding so the content height stays the
            // same. For example, going from (0,3) to (0,5) adds 10 - 6 = 4.
            RowHeight += value.Vertical - m_rowPadding.Vertical;
            m_rowPadding = value;
            OnPropertyChanged(nameof(RowPadding));
        }
    }

    protected Padding m_rowPadding = new(0, 3);

    public ControlGrid()
    {
        ShowHeader = false;
        Border = BorderType.None;
        GridLines = GridLines.None;
        AllowMultipleSelection = false;
        AllowColumnReordering = false;
    }
}
