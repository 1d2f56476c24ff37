/*
 * Draws the graph mapper on the canvas as a resizable box holding a grid, optional red marks where
 * input numbers fall on the x-axis, and the owner's functions. It also routes mouse input to
 * resizing, axis panning, or the owner's function editor. The size lives in a field mirrored into
 * the owner's custom values, and layout centres that size on the pivot and hands the padded graph
 * rectangle to the editor as its frame boundary. Canvas navigation, axis drags and the sidecar
 * editor window all replace the editor frame, reproject, and push the new frame to the window.
 * Edits returned from the window are duplicated, swapped into the editor under the owner's lock
 * between begin and commit calls, and then the owner is expired.
 */
using Grasshopper2.Extensions;

namespace Grasshopper2.Components.Standard
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Data;
    using Doc;
    using Doc.Attributes;
    using Eto.Drawing;
    using Eto.Forms;
    using global::Eto.Drawing;
    using global::Eto.Forms;
    using Extensions;
    using GrasshopperIO;
    using UI;
    using UI.Canvas;
    using UI.Flex;
    using UI.Graphing;
    using UI.Grid;
    using UI.Primitives;
    using UI.Skinning;
    using UI.Tooltip;
    using Undo;

    /// <summary>
    /// A resizable on-canvas viewer and editor for the interpolation function.
    /// </summary>
    internal sealed partial class GraphMapperAttributes : ComponentAttributes, INestedNavigation, ICursorAwareAttributes, IFunctionEditorHost
    {
        #region Constructor

        /// <summary>
        /// Key under which the graph size is stored in the owner's custom values; StoredSize reads
        /// it lazily and writes it on change.
        /// </summary>
        internal const string SizeKey = "GraphMapper.Size";

        internal static readonly SizeF DefaultSize = new(200, 200);
        /// <summary>
        /// Lower bound applied both in layout and during interactive resizing, so the box never
        /// drops below 60 by 36 even if a smaller size was stored.
        /// </summary>
        private static readonly SizeF MinimumSize = new(60, 36);
        /// <summary>
        /// Inset between the central box and the drawn graph area; the resize handle, clipping and
        /// the editor frame boundary all use the inset rectangle.
        /// </summary>
        private const float GraphPadding = 6;
        private const float ResizeHandle = 14;

        private SizeF _size;
        /// <summary>
        /// Cached pixel columns for the value marks, valid only while _valueTree is the same tree
        /// instance and _valueDomain equals the current x-domain.
        /// </summary>
        private int[] _valueColumns;
        private ITree _valueTree;
        private DomainF _valueDomain;

        /// <summary>
        /// Set only between a primary press on the resize handle and the matching mouse up; the
        /// drag and up hooks test it before anything else.
        /// </summary>
        private ResizingState _sizingState;
        /// <summary>
        /// Graph state captured when resizing starts, so mouse up can add one undo record for the
        /// whole resize.
        /// </summary>
        private GraphMapperComponent.GraphState? _resizeUndo;
        /// <summary>
        /// Set only during a secondary-button drag that began on an axis label.
        /// </summary>
        private AxisDragState _dragState;
        private readonly FunctionEditorForm _editorForm;

        public GraphMapperAttributes(GraphMapperComponent owner)
          : base(owner)
        {
            Owner = owner;
            _editorForm = new FunctionEditorForm(this);

            // Each hook handles resizing or axis dragging itself and otherwise ignores the event
            // or forwards it to the editor's responder.
            Responder.MouseDownHook += MouseDownHook;
            Responder.MouseDragHook += MouseDragHook;
            Responder.MouseUpHook += MouseUpHook;
            Responder.MouseDoubleClickHook += MouseDoubleClickHook;

            // Any change to the editor display re-lays out the owner so the new display gets
            // drawn.
            Owner.Editor.DisplayChanged += (s, e) => Owner.OnLayoutChanged();
        }

        public GraphMapperComponent Owner { get; }

        /// <summary>
        /// An empty field triggers a reload from custom values, falling back to DefaultSize. The
        /// setter ignores empty and unchanged sizes, so custom values are only written on a real
        /// change.
        /// </summary>
        private SizeF StoredSize
        {
            get
            {
                // Lazily reload whenever the live value is empty.
                if (_size.IsEmpty)
                    _size = Owner.CustomValues.Get(SizeKey, DefaultSize);
                return _size;
            }
            set
            {
                if (value.IsEmpty)
                    return;
                if (value == _size)
                    return;

                _size = value;
                Owner.CustomValues.Set(SizeKey, value);
            }
        }

        /// <summary>
        /// Unlike StoredSize, setting this also invalidates layout so LayoutCentralBox runs again
        /// with the new size.
        /// </summary>
        internal SizeF GraphSize
        {
            get => StoredSize;
            set
            {
                StoredSize = value;
                InvalidateLayout();
            }
        }

        protected override void LayoutCentralBox(Font font)
        {
            // The box is centred on the pivot with left and top floored to whole pixels; for
            // example pivot (100.3, 50) and size 200 by 200 give left 0 and top -50.
            var size = SizeF.Max(MinimumSize, StoredSize);
            var pivot = Pivot.ToPoint();
            var left = (float)Math.Floor(pivot.X - size.Width * 0.5f);
            var top = (float)Math.Floor(pivot.Y - size.Height * 0.5f);
            CentralBox = new RectangleF(left, top, size.Width, size.Height);
            ContentBox = RectangleF.FromCenter(CentralBox.Center, new SizeF(24, 24));
            // Keeps the editor's pixel frame matched to the drawn graph area after every layout,
            // so value-to-pixel mapping and hit tests agree with what is drawn.
            Owner.Editor.SetFrameBoundary(GraphBounds);
        }

        #endregion

        #region Geometry

        private RectangleF GraphBounds => CentralBox.AdjustSides(-GraphPadding);

        private RectangleF ResizeHandleBox
        {
            get
            {
                var bounds = GraphBounds;
                // A 14-pixel square in the bottom-right corner of the padded graph area.
                return new RectangleF(bounds.Right - ResizeHandle, bounds.Bottom - ResizeHandle, ResizeHandle, ResizeHandle);
            }
        }

        private RectangleF XLabelBox => Owner.Editor.XLabelBox;

        private RectangleF YLabelBox => Owner.Editor.YLabelBox;

        private bool IsInsideResizeHandle(PointF point)
        {
            var handle = ResizeHandleBox;
            if (!handle.Contains(point))
                return false;

            var dx = point.X - handle.Left;
            var dy = point.Y - handle.Top;
            // Only the lower-right triangle of the square counts, where the offsets from its
            // top-left sum to at least 14. Offset (10, 5) sums to 15 and hits; (3, 4) sums to 7
            // and misses. This is the same triangle DrawResizeHandle fills.
            return dx + dy >= ResizeHandle;
        }

        #endregion

        #region Drawing

        protected override void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
        {
            var bounds = GraphBounds;

            context.Graphics.FillRectangle(shade.Apex.Lighten(0.25f), bounds);

            // Clipping to the graph bounds cuts off grid lines and curves that leave the frame;
            // the old clip is restored before the shadow and border are drawn.
            var previousClip = context.Graphics.ClipBounds;
            context.Graphics.SetClip(bounds);

            DrawGraphInterior(context);

            context.Graphics.SetClip(previousClip);

            context.Graphics.DrawInsideShadow(bounds, ShadowEdge.Interior, ShadowSize.Medium);
            context.Graphics.DrawRectangle(shade.EdgePen, bounds);

            Owner.Editor.DrawAxisLabels(context, shade.Edge, shade.Apex);
            DrawResizeHandle(context, shade);
        }

        private void DrawResizeHandle(Context context, Shade shade)
        {
            var handle = ResizeHandleBox;

            context.Graphics.FillPolygon(shade.Edge, new[] { handle.TopRight, handle.BottomRight, handle.BottomLeft });

            using var mark = new Pen(shade.Apex.WithA(0.7f), 1)
            {
                LineCap = PenLineCap.Round,
            };
            // Three strokes parallel to the triangle's diagonal, each 3 pixels deeper into the
            // corner.
            context.Graphics.DrawLine(mark, handle.TopRight.Move(-1, 4), handle.BottomLeft.Move(4, -1));
            context.Graphics.DrawLine(mark, handle.TopRight.Move(-1, 7), handle.BottomLeft.Move(7, -1));
            context.Graphics.DrawLine(mark, handle.TopRight.Move(-1, 10), handle.BottomLeft.Move(10, -1));
        }

        private void DrawGraphInterior(Context context)
        {
            var editor = Owner.Editor;
            // An empty boundary means layout has not yet given the editor a frame, so nothing is
            // drawn.
            if (editor.Frame.Boundary.IsEmpty)
                return;

            editor.TickRatioSnap(context);

            var frame = editor.Frame;
            DrawGrid(context, frame);
            if (Owner.ShowValues)
                DrawValueLines(context, frame);

            var graphics = new FunctionGraphics(context, frame)
            {
                UIs = editor.All
            };
            graphics.MakeCompact();

            // Three passes draw unselected functions without grips, then unselected ones with
            // grips, then selected ones, so selected curves paint over the rest.
            DrawFunctions(graphics, ui => !ui.Selected && !ui.GripsOn);
            DrawFunctions(graphics, ui => !ui.Selected && ui.GripsOn);
            DrawFunctions(graphics, ui => ui.Selected);

            // Grips are drawn after every curve so no curve covers them.
            foreach (var ui in editor.All)
            {
                if (!ui.GripsOn)
                    continue;

                ui.DrawGripFlourishes(graphics);
                ui.DrawGripShapes(graphics);
            }
        }

        private static void DrawGrid(Context context, FrameF frame)
        {
            var grid = OrthoGrid.Default
                .WithAxisColours(Colors.DimGray, Colors.DimGray);
            // The grid is fitted to the frame's pixel boundary and its current x and y ranges, so
            // it follows pans and zooms.
            grid.Setup(frame.Boundary, (frame.X.Min, frame.X.Max), (frame.Y.Min, frame.Y.Max));
            grid.Draw(context, GridElements.All);
        }

        /// <summary>
        /// Marks input values along the x-axis.
        /// </summary>
        private void DrawValueLines(Context context, FrameF frame)
        {
            var columns = EnsureValueColumns(frame);
            if (columns.IsNullOrEmpty())
                return;

            var boundary = frame.Boundary;
            var top = boundary.Top;
            var bottom = boundary.Bottom;
            // Fade the marks as they crowd together.
            var crowding = (columns.Length / Math.Max(1f, boundary.Width) - 0.05f) / 0.35f;
            var alpha = Math.Min(1f, 0.8f + crowding * -0.8f);
            if (alpha < 0.02f)
                return;

            using var pen = new Pen(OpenColor.Red7.WithA(alpha), 1);
            foreach (var column in columns)
            {
                context.Graphics.DrawLine(pen, new PointF(column, top), new PointF(column, bottom));
            }
        }

        private int[] EnsureValueColumns(FrameF frame)
        {
            // Only data that is a Tree<double> yields marks; anything else gives null and an empty
            // column list.
            var tree = ((IDocumentObject)Owner.Parameters.Input(0)).State?.Data?.Tree() as Tree<double>;
            // New input data or any change to the x-domain, such as a pan or zoom along x,
            // rebuilds the cache.
            if (_valueColumns != null && ReferenceEquals(tree, _valueTree) && frame.X.Equals(_valueDomain))
                return _valueColumns;

            _valueTree = tree;
            _valueDomain = frame.X;
            _valueColumns = tree == null ? Array.Empty<int>() : BuildValueColumns(tree, frame);
            return _valueColumns;
        }

        /// <summary>
        /// Collects the distinct pixel columns at which visible input values land. One
        /// mark per column bounds the marks to at most the graph's pixel width.
        /// </summary>
        private static int[] BuildValueColumns(Tree<double> tree, FrameF frame)
        {
            var boundary = frame.Boundary;
            // The boundary spans pixel columns first through the ceiling of its right edge; for
            // Left 10.4 and Right 209.6 that is first 10 and width 200, with 201 slots covering
            // columns 10 to 210.
            var first = (int)Math.Floor(boundary.Left);
            var width = (int)Math.Ceiling(boundary.Right) - first;
            if (width <= 0)
                return Array.Empty<int>();

            var seen = new bool[width + 1];
            var columns = new List<int>();
            var watch = Stopwatch.StartNew();
            var examined = 0;
            foreach (var value in tree.NonNullItems)
            {
                // The clock is checked on the first item and on every 4096th after it. Past 5 ms
                // the scan stops and keeps what it found, so a large tree may be only partly
                // marked.
                if ((examined++ & 4095) == 0 && watch.ElapsedMilliseconds > 5)
                    break;
                // NaN values and values outside the visible x-range produce no mark.
                if (double.IsNaN(value) || !frame.X.IsVisible(value))
                    continue;

                var column = (int)Math.Round(frame.X.PixelAt(value));
                var offset = column - first;
                // Columns outside the slots, or already marked, are skipped so each column is
                // listed once.
                if (offset < 0 || offset >= seen.Length || seen[offset])
                    continue;

                seen[offset] = true;
                columns.Add(column);
                // Once more columns than width are listed, every one of the width + 1 slots is
                // taken and no further value could add one.
                if (columns.Count > width)
                    break;
            }

            return columns.ToArray();
        }

        private void DrawFunctions(FunctionGraphics graphics, Func<FunctionUi, bool> filter)
        {
            foreach (var ui in Owner.Editor.All)
            {
                if (!filter(ui))
                    continue;

                ui.SetupDrawing(graphics, true);
                // Hints are drawn only for functions whose grips are on.
                if (ui.GripsOn)
                    ui.DrawHints(graphics);
                ui.DrawGraph(graphics);
            }
        }

        #endregion

        #region Interaction

        private Response MouseDownHook(ResponseMouseArgs e)
        {
            // A secondary press on an axis label starts an axis drag from the frame at press time:
            // mode 1 pans along x and mode 2 along y.
            if (e.Buttons == MouseButtons.Alternate)
            {
                AxisDragState drag;
                if (XLabelBox.Contains(e.ContentLocation))
                    drag = new AxisDragState(1, e.ContentLocation, Owner.Editor.Frame);
                else if (YLabelBox.Contains(e.ContentLocation))
                    drag = new AxisDragState(2, e.ContentLocation, Owner.Editor.Frame);
                else
                    return Response.Ignored;

                _dragState = drag;
                // Focus goes to this object on the canvas, when an editor instance and canvas
                // exist.
                Editor.Instance?.Canvas?.PushFocus(this);
                return Response.Handled;
            }

            if (e.Buttons != MouseButtons.Primary)
                return Response.Ignored;

            if (IsInsideResizeHandle(e.ContentLocation))
            {
                // Records the starting size, the press point and the rounded top-left corner; the
                // drag hook computes the new size from these.
                _sizingState = new ResizingState(CentralBox.Size, e.ContentLocation, CentralBox.TopLeft.Round());
                _resizeUndo = Owner.CaptureGraphState();
                return Response.Capture;
            }

            // Primary presses on axis labels go to the editor's own responder.
            if (XLabelBox.Contains(e.ContentLocation) || YLabelBox.Contains(e.ContentLocation))
                return Owner.Editor.Responder.MouseDown(e);

            if (!GraphBounds.Contains(e.ContentLocation))
                return Response.Ignored;

            // The hit test ignores vectors and scalars; a press on a function is passed to the
            // editor.
            var exists = Owner.Editor.ElementAt(e.ContentLocation, considerVectors: false, considerScalars: false).ui;
            if (exists != null)
                return Owner.Editor.Responder.MouseDown(e);

            // A press on empty graph area deselects vectors in every function, re-lays out only if
            // anything was selected, and is handled either way.
            if (SelectedToNone())
                Owner.OnLayoutChanged();

            return Response.Handled;

            bool SelectedToNone()
            {
                var change = false;
                foreach (var ui in Owner.Editor.All)
                {
                    var anySelected = false;
                    foreach (var _ in ui.Arguments.AllSelectedVectors)
                    {
                        anySelected = true;
                        break;
                    }

                    if (!anySelected)
                        continue;

                    ui.Arguments.DeselectAll();
                    change = true;
                }

                return change;
            }
        }

        private Response MouseDragHook(ResponseMouseArgs e)
        {
            if (_sizingState != null)
            {
                // The size follows the pointer from the press point, never below the minimum. The
                // graph is centred on the pivot, so the pivot moves by half the growth and the
                // top-left corner stays.
                var p = e.ContentLocation;
                // For example, a 200 by 200 box pressed at (300, 300) and dragged to (350, 280)
                // becomes 250 by 180. With the corner at (100, 100) the pivot becomes (225, 190),
                // and the new layout keeps that corner in place.
                var size = SizeF.Max(MinimumSize, new SizeF(
                    _sizingState.Size.Width + p.X - _sizingState.Down.X,
                    _sizingState.Size.Height + p.Y - _sizingState.Down.Y));
                Pivot = new PointF(_sizingState.Corner.X + 0.5f * size.Width, _sizingState.Corner.Y + 0.5f * size.Height);
                GraphSize = size;
                return Response.Handled;
            }

            if (_dragState != null)
            {
                // An axis drag pans the frame it started with along that axis only.
                var p = e.ContentLocation;
                // Each move pans from the frame captured at press time, so offsets do not build up
                // between events.
                var to = _dragState.Mode == 1 ? new PointF(p.X, _dragState.Down.Y) : new PointF(_dragState.Down.X, p.Y);
                Owner.Editor.Frame = _dragState.Frame.Pan(_dragState.Down, to);
                Owner.Editor.Reproject();
                _editorForm.SynchroniseProjection(Owner.Editor.Frame);
                return Response.Handled;
            }

            return Owner.Editor.Responder.MouseDrag(e);
        }

        private Response MouseUpHook(ResponseMouseArgs e)
        {
            if (_sizingState != null)
            {
                _sizingState = null;
                // An undo record is added only when the owner's graph size differs from the size
                // captured at the press, so a click on the handle without moving records nothing.
                if (_resizeUndo is GraphMapperComponent.GraphState undoState)
                {
                    _resizeUndo = null;
                    if (undoState.Size != Owner.GraphSize)
                        Owner.AddUndoRecord(new VerbNoun("Resize", "Graph"), new GraphMapperComponent.GraphMapperUndoAction(Owner, GraphMapperComponent.GraphMapperUndoAction.Kind.Size, undoState));
                }

                return Response.Release;
            }

            if (_dragState != null)
            {
                _dragState = null;
                // Releasing a secondary-button axis drag opens the axis menu, so a plain
                // right-click on a label also shows it.
                if (e.Buttons == MouseButtons.Alternate)
                    ShowAxisContextMenu();
                return Response.Release;
            }

            return Owner.Editor.Responder.MouseUp(e);
        }

        private Response MouseDoubleClickHook(ResponseMouseArgs e)
        {
            if (e.Buttons != MouseButtons.Primary)
                return Response.Ignored;

            // A primary double-click inside the graph area opens the sidecar editor window.
            if (!GraphBounds.Contains(e.ContentLocation))
                return Response.Ignored;

            ShowEditorWindow();
            return Response.Handled;
        }

        public override bool ShowTooltipAt(PointF point)
        {
            // Axis tooltips take priority, then the resize handle, then the base tooltip.
            if (Owner.Editor.ShowAxisTooltipAt(point))
                return true;

            if (IsInsideResizeHandle(point))
            {
                Frame.Show(null, "Resize", "Drag to resize the graph area.");
                return true;
            }

            return base.ShowTooltipAt(point);
        }

        Cursor ICursorAwareAttributes.CursorAt(PointF point)
        {
            if (IsInsideResizeHandle(point))
                return Cursors.SizeBottomRight;

            return Owner.Editor.CursorAt(point);
        }

        private void ShowAxisContextMenu()
        {
            var menu = new ContextMenu();
            Owner.Editor.PopulateAxisMenu(menu);
            var canvas = Editor.Instance?.Canvas;
            if (canvas != null)
                menu.Show(canvas);
            else
                menu.Show();
        }

        #endregion

        #region Sidecar editor window

        RectangleF INestedNavigation.MotionBoundary => GraphBounds;

        MotionType INestedNavigation.MotionTypes
        {
            get
            {
                // When both axes are locked, no navigation is allowed. Otherwise zoom is always
                // allowed, together with panning along each unlocked axis.
                var constraints = Owner.Editor.Constraints;
                if (constraints.LockX && constraints.LockY)
                    return MotionType.None;

                var types = MotionType.Zoom;
                if (!constraints.LockX)
                    types |= MotionType.PanHorizontal;
                if (!constraints.LockY)
                    types |= MotionType.PanVertical;
                return types;
            }
        }

        bool INestedNavigation.BeginPan(PointF from, out object state)
        {
            // The frame at the start of the gesture becomes the state, and ContinuePan always pans
            // from it by the total offset rather than step by step.
            state = Owner.Editor.Frame;
            return true;
        }

        bool INestedNavigation.ContinuePan(PointF from, float dx, float dy, object state)
        {
            Owner.Editor.Frame = ((FrameF)state).Pan(from, from.Move(dx, dy));
            Owner.Editor.Reproject();
            _editorForm.SynchroniseProjection(Owner.Editor.Frame);
            return true;
        }

        bool INestedNavigation.BeginZoom(PointF from, out object state)
        {
            state = Owner.Editor.Frame;
            return true;
        }

        bool INestedNavigation.ContinueZoom(PointF from, float dy, object state)
        {
            // Zoom is driven only by vertical motion from the start point, again measured against
            // the frame at the start.
            Owner.Editor.Frame = ((FrameF)state).Zoom(from, from.Move(0, dy));
            Owner.Editor.Reproject();
            _editorForm.SynchroniseProjection(Owner.Editor.Frame);
            return true;
        }

        private void ShowEditorWindow() => _editorForm.Show();
        #endregion

        #region IFunctionEditorHost

        string IFunctionEditorHost.Title => "Graph Mapper — " + Owner.Nomen.Name;

        FunctionUi[] IFunctionEditorHost.Functions => Owner.Editor.All;

        FrameF IFunctionEditorHost.Frame => Owner.Editor.Frame;

        double IFunctionEditorHost.Ratio => Owner.Editor.CurrentRatio();

        void IFunctionEditorHost.FunctionsEdited(FunctionUi[] functions, FrameF frame)
        {
            // The window's functions are duplicated so the editor keeps its own instances, which
            // are shown with grips on and nothing selected.
            var stored = functions.Convert(IO.Duplicate);
            foreach (var f in stored)
            {
                f.GripsOn = true;
                f.Selected = false;
            }

            // The swap runs between BeginFunctionEdit and CommitFunctionEdit. The clear, add and
            // output sync happen under EditorLock, so code taking the same lock never sees a
            // half-replaced editor.
            Owner.BeginFunctionEdit();
            lock (Owner.EditorLock)
            {
                Owner.Editor.Clear();
                Owner.Editor.Add(stored);
                Owner.SyncOutputs();
            }

            Owner.CommitFunctionEdit();
            Owner.OnLayoutChanged();
            // Schedules a re-solve of the owner when it belongs to a document.
            Owner.Document?.Solution.DelayedExpire(Owner);
        }

        void IFunctionEditorHost.FrameChanged(FrameF frame) => Owner.OnLayoutChanged();

        void IFunctionEditorHost.Opened()
        {
        }
        #endregion

        #region State

        /// <summary>
        /// Snapshot taken at the resize press: starting box size, press point and fixed top-left
        /// corner.
        /// </summary>
        private sealed class ResizingState
        {
            public readonly SizeF Size;
            public readonly PointF Down;
            public readonly PointF Corner;

            public ResizingState(SizeF size, PointF down, PointF corner)
            {
                Size = size;
                Down = down;
                Corner = corner;
            }
        }

        /// <summary>
        /// Snapshot for an axis drag: mode 1 pans along x, mode 2 along y, starting from the press
        /// point and the frame at that moment.
        /// </summary>
        private sealed class AxisDragState
        {
            public readonly int Mode;
            public readonly PointF Down;
            public readonly FrameF Frame;

            public AxisDragState(int mode, PointF down, FrameF frame)
            {
                Mode = mode;
                Down = down;
                Frame = frame;
            }
        }
        #endregion
    }
}
