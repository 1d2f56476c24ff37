/*
 * Shows the breakpoints that reference the viewed code as a single-column tree grid and reports
 * selection changes through BreakpointSelectionChanged. View rebuilds every row from the debug
 * controls and keeps the selection on the same breakpoint when it still exists. The debug start,
 * update and stop hooks leave the list as it is.
 */
using Eto.Forms;
using Rhino.Runtime.Code;
using Rhino.Runtime.Code.Execution.Debugging;
using RhinoCodeEditor.Editor;
using System.Linq;

namespace RhinoCodeEditor.Debugger.Views
{
    internal sealed class BreakpointsView : DebuggerItemView<BreakpointItem,TreeGridItem>
    {
        public event BreakpointsViewBreakpointSelectionChanged? BreakpointSelectionChanged;

        public DebugBreakpoint? SelectedBreakpoint => SelectedItem is BreakpointItem item ? item.Breakpoint : null;

        /// <summary>
        /// ImageTextCell(0, 1) draws the image from each item's Values[0] and the text from
        /// Values[1], the layout that BreakpointItem fills.
        /// </summary>
        readonly GridColumn _breakpoints = new()
        {
            DataCell = new ImageTextCell(0, 1)
            {
                TextAlignment = TextAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            },
            Editable = false
        };

        public BreakpointsView()
        {
            Columns.Add(_breakpoints);
        }

        public override void View(Rhino.Runtime.Code.Code code, IDebugControls controls)
        {
            // The selection is captured before the rows are rebuilt. The new rows are fresh
            // objects, so it is matched again by breakpoint equality.
            DebugBreakpoint? active = SelectedBreakpoint;
            bool hasActive = active is not null;

            m_root.Children.Clear();

            BreakpointItem? activeItem = null;
            bool hasActiveItem = false;
            // Rows follow reference position, so breakpoints appear in source order. A breakpoint
            // that no longer exists gets no row, and then no selection is restored.
            foreach (DebugBreakpoint breakpoint in controls.Breakpoints.WhereReferences(code).OrderBy(static bp => bp.Reference.Position))
            {
                var item = new BreakpointItem(breakpoint);
                if (hasActive && breakpoint.Equals(active))
                {
                    activeItem = item;
                    hasActiveItem = true;
                }

                m_root.Children.Add(item);
            }

            if (hasActiveItem)
            {
                SelectedItem = activeItem;
            }

            ReloadData();
        }

        public override void OnDebugStarted(Rhino.Runtime.Code.Code code, IDebugControls controls)
        {
        }

        public override void OnDebugUpdated(Rhino.Runtime.Code.Code code, IDebugControls controls)
        {
        }

        public override void OnDebugStopped(Rhino.Runtime.Code.Code code, IDebugControls controls)
        {
        }

        protected override void OnSelectionChanged(System.EventArgs e)
        {
            base.OnSelectionChanged(e);
            // Any selection that is not a BreakpointItem, including no selection, is reported as
            // null.
            if (SelectedItem is BreakpointItem item)
            {
                BreakpointSelectionChanged?.Invoke(item.Breakpoint);
            }
            else
            {
                BreakpointSelectionChanged?.Invoke(null);
            }
        }
    }
}
