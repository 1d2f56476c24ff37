#region Header

using System;

using Eto.Drawing;
using Eto.Forms;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;

#endregion

namespace Grasshopper2.UI.Grid
{
    /// <summary>
    /// Represent a 2D grid.
    /// </summary>
    public class OrthoGrid
    {
        // Cached values.
        private double _xu; // x-unit
        /// <summary>
        /// Cached by InvalidateStaleCaches; the units are pixels per grid unit, and the origin is
        /// in control coordinates.
        /// </summary>
        private double _yu; // y-unit
        private double _x0; // x-origin
        private double _y0; // y-origin
        private RectangleF _frame;

        /// <summary>
        /// These arrays and the labels are rebuilt lazily during drawing after any change of frame,
        /// origin or unit.
        /// </summary>
        private GridLine[] _xLines; // null -> needs computation
        private GridLine[] _yLines; // null -> needs computation
        private LabelCoverage _labels;

        /// <summary>
        /// Create a new OrthoGrid.
        /// </summary>
        /// <param name="xAxis">The X axis style. If this is null, a default x-axis is assumed.</param>
        /// <param name="yAxis">The Y axis style. If this is null, a default y-axis is assumed.</param>
        /// <param name="xLines">The X line style. If this is null, a default x-line style is assumed.</param>
        /// <param name="yLines">The Y line style. If this is null, a default y-line style is assumed.</param>
        /// <param name="marks">The marker style. If this is null, a default marker style is assumed.</param>
        public OrthoGrid(AxisStyle xAxis, AxisStyle yAxis,
                     LineStyle xLines, LineStyle yLines,
                     MarkStyle marks)
        {
            // Each null style falls back to its own default independently.
            if (xAxis == null) xAxis = AxisStyle.DefaultX;
            if (yAxis == null) yAxis = AxisStyle.DefaultY;
            if (xLines == null) xLines = LineStyle.Default;
            if (yLines == null) yLines = LineStyle.Default;
            if (marks == null) marks = MarkStyle.Default;

            XAxis = xAxis;
            YAxis = yAxis;
            XLines = xLines;
            YLines = yLines;
            Marks = marks;
        }
        /// <summary>
        /// Get a completely default grid which is a somewhat faint "standard"-coloured instance
        /// of a grid system.
        /// </summary>
        public static OrthoGrid Default =>
            new OrthoGrid
            (AxisStyle.Default, AxisStyle.Default, LineStyle.Default, LineStyle.Default, MarkStyle.Default);
        /// <summary>
        /// Get a complete default grid, but with a minor grid line spacing of max 6 pixels instead of 12.
        /// </summary>
        public static OrthoGrid DefaultTight =>
            new OrthoGrid
            (AxisStyle.DefaultTight, AxisStyle.DefaultTight, LineStyle.DefaultTight, LineStyle.DefaultTight, MarkStyle.Default);

        /// <summary>
        /// Get this grid's x-axis.
        /// </summary>
        public AxisStyle XAxis { get; }
        /// <summary>
        /// Get this grid's y-axis.
        /// </summary>
        public AxisStyle YAxis { get; }
        /// <summary>
        /// Get this grid's x-line style.
        /// </summary>
        public LineStyle XLines { get; }
        /// <summary>
        /// Get this grid's y-line style.
        /// </summary>
        public LineStyle YLines { get; }
        /// <summary>
        /// Get this grid's marker style.
        /// </summary>
        public MarkStyle Marks { get; }

        /// <summary>
        /// Compute the asymptotic snapping distance.
        /// </summary>
        /// <param name="x">Computed value for x-snapping distance. The value is PositiveInfinity
        /// if snapping in this direction is impossible due to lack of content grid lines.</param>
        /// <param name="y">Computed value for y-snapping distance. The value is PositiveInfinity
        /// if snapping in this direction is impossible due to lack of content grid lines.</param>
        public bool ResolveSnapping(out double x, out double y)
        {
            // Both results stay at infinity and false is returned until the line arrays have been
            // built by a Draw call.
            x = double.PositiveInfinity;
            y = double.PositiveInfinity;
            GridLine[] xl = _xLines;
            GridLine[] yl = _yLines;
            if (xl == null || yl == null)
                return false;

            // Distances are measured from the first line only, so this is the nearest spacing from
            // element 0, not the minimum over all adjacent pairs.
            double x0 = xl.Length > 0 ? xl[0].Value.ToDouble() : 0.0;
            for (int i = 1;
                 i < xl.Length;
                 i++)
            {
                x = Math.Min(x, Math.Abs(x0-xl[i].Value.ToDouble()));
            }

            double y0 = yl.Length > 0 ? yl[0].Value.ToDouble() : 0.0;
            for (int i = 1;
                 i < yl.Length;
                 i++)
            {
                y = Math.Min(y, Math.Abs(y0-yl[i].Value.ToDouble()));
            }
            return true;
        }

        /// <summary>
        /// Get a modified copy of grid.
        /// </summary>
        public OrthoGrid WithXAxis(AxisStyle style) => WithAxes(style, YAxis);
        /// <summary>
        /// Get a modified copy of grid.
        /// </summary>
        public OrthoGrid WithYAxis(AxisStyle style) => WithAxes(XAxis, style);
        /// <summary>
        /// Get a modified copy of grid. You may specify null for either of the axes, in which case the
        /// standard axis style requested will be used.
        /// </summary>
        public OrthoGrid WithAxes(AxisStyle xStyle, AxisStyle yStyle) =>
            new OrthoGrid
            (xStyle ?? AxisStyle.DefaultX, yStyle ?? AxisStyle.DefaultY, XLines, YLines, Marks);

        /// <summary>
        /// Get a modified copy of grid.
        /// </summary>
        public OrthoGrid WithXLines(LineStyle style) => WithLines(style, YLines);
        /// <summary>
        /// Get a modified copy of grid.
        /// </summary>
        public OrthoGrid WithYLines(LineStyle style) => WithLines(XLines, style);
        /// <summary>
        /// Get a modified copy of grid. You may specify null for either of the lines, in which case
        /// the standard line style requested will be used.
        /// </summary>
        public OrthoGrid WithLines(LineStyle xStyle, LineStyle yStyle) =>
            new OrthoGrid
            (XAxis, YAxis,
             xStyle ?? LineStyle.Default, yStyle ?? LineStyle.Default, Marks);

        /// <summary>
        /// Get a modified copy of grid.
        /// </summary>
        public OrthoGrid WithMarks(MarkStyle style) =>
            new OrthoGrid(XAxis, YAxis, XLines, YLines, style ?? MarkStyle.Default);

        /// <summary>
        /// Get a modified copy of this grid, in which the x-axis and y-axis use the specified colours.
        /// </summary>
        public OrthoGrid WithAxisColours(Color xColour, Color yColour)
        {
            var nx = XAxis.WithColour(xColour);
            var ny = YAxis.WithColour(yColour);

            return WithAxes(nx, ny);
        }

        /// <summary>
        /// Convert grid coordinates to control coordinates.
        /// </summary>
        /// <param name="x">The X value.</param>
        /// <param name="y">The Y value.</param>
        /// <param name="xʹ">The converted X control value.</param>
        /// <param name="yʹ">The converted Y control value.</param>
        public void GridToControl(double x, double y, out double xʹ, out double yʹ)
        {
            // Control y grows downward, so grid y is subtracted; this is the exact inverse of
            // ControlToGrid.
            xʹ = _x0+x*_xu;
            yʹ = _y0-y*_yu;
        }
        /// <summary>
        /// Convert control coordinates to grid coordinates.
        /// </summary>
        /// <param name="x">The X value.</param>
        /// <param name="y">The Y value.</param>
        /// <param name="xʹ">The converted grid x-coordinate.</param>
        /// <param name="yʹ">The converted grid y-coordinate.</param>
        public void ControlToGrid(double x, double y, out double xʹ, out double yʹ)
        {
            xʹ = (x-_x0)/_xu;
            yʹ = -(y-_y0)/_yu;
        }

        /// <summary>
        /// Call this once to setup the grid origin, frame and spacing. This call only makes sense if you
        /// don't plan to zoom or pan inside of the grid: this at least for a time.
        /// </summary>
        /// <param name="frame">The event clip area rectangle (client, not document size).</param>
        /// <param name="origin">The origin to draw the x- and y-axes through.</param>
        /// <param name="unit">The absolute unit size, in client/control pixels.</param>
        public void Setup(RectangleF frame, PointF origin, SizeF unit)
        {
            // Both checks use Eto's IsEmpty, so a zero width or height on its own is enough to
            // reject.
            if (frame.IsEmpty)
                throw new ArgumentException("Frame may not be empty.");
            if (unit.IsEmpty)
                throw new ArgumentException("Unit box may not be empty.");

            InvalidateStaleCaches(frame, origin.X, origin.Y, unit.Width, unit.Height);
        }
        /// <summary>
        /// Call this once to setup the grid origin, frame and spacing for the grid.
        /// This call will convert the specified content/drawing domains to origins and
        /// spacings given the specified client rectangle size.
        /// </summary>
        /// <param name="frame">The event clip area rectangle (client, not document size).</param>
        /// <param name="xDomain">The domain of x=(xmin,xmax).</param>
        /// <param name="yDomain">The domain of y=(ymin,ymax).</param>
        public void Setup(RectangleF frame, (double x0, double x1) xDomain, (double y0, double y1) yDomain)
        {
            // Reversed domains give negative deltas and therefore negative units, which mirrors
            // the axis.
            double dx = xDomain.x1-xDomain.x0;
            double dy = yDomain.y1-yDomain.y0;
            if (dx.Equals(0) || dy.Equals(0))
                throw new ArgumentException("Domains may not be zero-length.");

            // Compute origin.
            // The control's coordinate system has its origin in the upper left corner,
            // but normally we'd expect a drawing/diagram to have the origin in the
            // lower left corner. Hence we have to invert the axes gradient for y
            // as well as the mapping of the drawings origin into the frame.
            double x0 = -xDomain.x0/dx;
            // Example: domain y in (-2, 8) gives -(-2)/10 = 0.2, then 0.8 after inversion, so the
            // origin sits 80% down the frame.
            double y0 = -yDomain.y0/dy;
            y0 = 1.0-y0;

            // x0,y0 is now in [0..1], and with y0 inverted,
            // meaning it now maps into the frame space.

            // compute the units
            double ux = frame.Width/dx;
            // Example: a frame 400 wide with x domain (0, 100) gives 4 pixels per unit.
            double uy = frame.Height/dy;

            var org = frame.PointAt((float) x0, (float) y0);
            var unit = new SizeF((float) ux, (float) uy);
            Setup(frame, org, unit);
        }
        
        private void InvalidateStaleCaches(RectangleF frame, double originX, double originY, double unitX, double unitY)
        {
            // Exact equality is used, so any change at all, even a tiny one, discards every cached
            // line and label.
            if (_x0.Equals(originX) && _y0.Equals(originY) && _frame.Equals(frame) &&
                _xu.Equals(unitX) && _yu.Equals(unitY))
                return;

            _xLines = null;
            _yLines = null;
            _labels = null;

            _xu = unitX;
            _yu = unitY;
            _frame = frame;
            _x0 = originX;
            _y0 = originY;
        }

        // 1. Construct the computed sequences if necessary.
        // 2. Compute the fade-in/fade-out affect for every element in the grid.
        // 3. Flatten the grid into an ordered list and draw it.
        public void Draw(Context context, GridElements elements)
        {
            // A zero unit or an empty frame means Setup has not been called; the default zero
            // fields make that detectable.
            if (_frame.IsZero || _xu.Equals(0.0) || _yu.Equals(0.0))
                throw new InvalidOperationException("You must first call Setup() prior to any Draw() calls.");

            // Determine control clip area.
            // Don't bother drawing if we're out of the area.
            var frame = ResolveVisibleFrame(context, _frame);
            if (frame.IsEmpty)
                return;

            // Lines come first so that the labels are drawn on top of them.
            DrawLinesAndAxes(context, elements);
            DrawLabels(context, elements);
        }

        private static RectangleF ResolveVisibleFrame(Context context, RectangleF frame) =>
            frame;
        
        private void DrawLinesAndAxes(Context context, GridElements elements)
        {
            bool drawLines = elements.HasFlag(GridElements.Lines);
            bool drawAxes = elements.HasFlag(GridElements.Axes);
            if (!drawLines && !drawAxes)
                return;

            // Labels depend on these arrays, so they must exist before EnsureGridLabels runs.
            EnsureGridLines();

            // The zero lines are held back and drawn after all other lines so the axes render on
            // top; when axes are off, the zero line is drawn as a normal line.
            GridLine zx = null; // Use this as storage for the x- and y-axes (result of fading).
            foreach (GridLine line in _xLines)
            {
                if (line.Value.IsZero && drawAxes)
                    zx = line;
                else if (drawLines)
                    DrawLine(context, line, XLines);
            }
            GridLine zy = null;
            foreach (GridLine line in _yLines)
            {
                if (line.Value.IsZero && drawAxes)
                    zy = line;
                else if (drawLines)
                    DrawLine(context, line, YLines);
            }

            if (zx != null)
                DrawAxis(context, zx, XAxis);
            if (zy != null)
                DrawAxis(context, zy, YAxis);
        }
        
        private void EnsureGridLines()
        {
            if (_yLines == null) _yLines = CreateYLines();
            if (_xLines == null) _xLines = CreateXLines();
        }

        private GridLine[] CreateXLines()
        {
            // Horizontal lines are laid out along y, negated so that grid values increase upward;
            // the negation is undone below when ctrlt is computed.
            var seq = XLines.ComputeSequence(-_y0, _yu, -_frame.Bottom, -_frame.Top);
            var rc = new GridLine[seq.Length];
            for (int i = 0;
                 i < seq.Length;
                 i++)
            {
                var it = seq[i];
                float ctrlt = -(float) it.Parameter;
                var p0 = new PointF(_frame.Left, ctrlt);
                var p1 = new PointF(_frame.Right, ctrlt);
                rc[i] = new GridLine(it.Value, GridDirection.X, new LineF(p0, p1), it.Fade);
            }
            return rc;
        }

        private GridLine[] CreateYLines()
        {
            var seq = YLines.ComputeSequence(_x0, _xu, _frame.Left, _frame.Right);
            var rc = new GridLine[seq.Length];
            for (int i = 0;
                 i < seq.Length;
                 i++)
            {
                var it = seq[i];
                float ctrlt = (float) it.Parameter;
                var p0 = new PointF(ctrlt, _frame.Bottom);
                var p1 = new PointF(ctrlt, _frame.Top);
                rc[i] = new GridLine(it.Value, GridDirection.Y, new LineF(p0, p1), it.Fade);
            }
            return rc;
        }

        private void DrawLine(Context context, GridLine line, LineStyle lineStyle)
        {
            // Near-transparent lines are skipped before a pen is allocated.
            if (line.Fade < 0.01f)
                return;

            // If the resulting (interpolated) line is invisible, skip it early.
            Pen pen = lineStyle.CreatePen(line.Fade);
            if (pen != null)
            {
                context.Graphics.DrawLine(pen, line.Line);
                pen.Dispose();
            }
        }

        private void DrawAxis(Context context, GridLine axis, AxisStyle axisStyle)
        {
            if (axis.Fade < 0.01f)
                return;

            // With a single colour there is no need to split at the origin, so the axis is drawn
            // as one line.
            if (axisStyle.NegativeColour == axisStyle.PositiveColour)
            {
                // Special-case: just draw the dashed axis through the whole thing...
                Pen pen = axisStyle.CreatePositivePen();
                if (pen != null)
                {
                    context.Graphics.DrawLine(pen, axis.Line);
                    pen.Dispose();
                }
                return;
            }

            var origin = new PointF((float) _x0, (float) _y0);
            // Either side may be null when the origin lies beyond that end of the axis.
            axis.Split(origin, out GridLine negativeSide, out GridLine positiveSide); // dash pattern properly offset.
            if (negativeSide != null)
            {
                Pen pen = axisStyle.CreateNegativePen();
                if (pen != null)
                {
                    context.Graphics.DrawLine(pen, negativeSide.Line);
                    pen.Dispose();
                }
            }
            if (positiveSide != null)
            {
                Pen pen = axisStyle.CreatePositivePen();
                if (pen != null)
                {
                    context.Graphics.DrawLine(pen, positiveSide.Line);
                    pen.Dispose();
                }
            }
        }
        
        private void DrawLabels(Context context, GridElements elements)
        {
            if (elements.HasFlag(GridElements.Marks))
            {
                EnsureGridLines();
                EnsureGridLabels();
                _labels?.Draw(context, _frame);
            }
        }

        private void EnsureGridLabels()
        {
            if (_labels != null)
                return;

            // The font is created once per label rebuild and reused for both axes.
            var font = StandardFonts.Sans(FontSize.Small+0, FontStyle.None);
            // FadeStart is larger than FadeEnd: labels begin fading at twice the spacing and are
            // gone at one spacing.
            _labels = new LabelCoverage
            {
                FadeEnd = Marks.Spacing,
                FadeStart = Marks.Spacing*2
            };
            CreateXLabels(font, _labels);
            CreateYLabels(font, _labels);
        }
        private void CreateXLabels(Font font, LabelCoverage coverage)
        {
            // x-lines are measured in vertical units (y coordinate)
            var lines = _yLines;
            if (lines.IsNullOrEmpty())
                return;

            float vert;
            if (Marks.Position == MarkerPosition.Adjacent)
            {
                // Some offset is required so that font renders next to the axis:
                vert = (float) _y0+1.5f*font.Size;
            }
            else
            {
                vert = (float) _y0;
            }
            // The label row is kept at least one font size inside the frame, so labels stay
            // visible when the axis is off-screen.
            vert = vert.Clip(_frame.Top + font.Size, _frame.Bottom - font.Size);

            var format = NumberFormat.Honest.Modify();
            // With base 10 the minimal format is used for the magnitude part; other bases keep the
            // leading-zero format.
            var xFormat = (XLines.Frequency == 10) ? NumberFormat.Minimal : format;
            var size = new SizeF(Marks.Spacing, 0);
            foreach (var it in lines)
            {
                float x = it.Line.X0;
                string label = it.Value.ToString(format, xFormat);
                var loc = new PointF(x, vert);

                var lbl = new Label(font, Marks.Colour, label, loc, LabelAlignment.Centre,
                                    LabelAlignment.Centre, size, LabelFreedom.Y);
                coverage.Inject(lbl);
            }
        }
        private void CreateYLabels(Font font, LabelCoverage coverage)
        {
            // y-lines are measured, uh, horizontal units (x-coordinate).
            var lines = _xLines;
            if (lines.IsNullOrEmpty())
                return;

            float horiz;
            if (Marks.Position == MarkerPosition.Adjacent)
            {
                horiz = (float) (_x0-1.0f*font.Size);
            }
            else
            {
                horiz = (float) _x0;
            }
            // The label column is clamped inside the frame, as for the x labels.
            horiz = horiz.Clip(_frame.Left + font.Size, _frame.Right - font.Size);

            var alignment = LabelAlignment.Centre;
            if (Marks.Position == MarkerPosition.Adjacent)
                alignment = LabelAlignment.Far;

            var format = NumberFormat.Honest.Modify();
            // The choice depends on XLines.Frequency, not YLines.Frequency.
            var yFormat = (XLines.Frequency == 10) ? NumberFormat.Minimal : format;
            var size = new SizeF(0, Marks.Spacing);
            foreach (var it in lines)
            {
                float y = it.Line.Y0;
                string label = it.Value.ToString(format, yFormat);
                var loc = new PointF(horiz, y);

                var lbl = new Label(font, Marks.Colour, label, loc, alignment,
                                    LabelAlignment.Centre, size, LabelFreedom.X);
                coverage.Inject(lbl);
            }
        }
    }
}
