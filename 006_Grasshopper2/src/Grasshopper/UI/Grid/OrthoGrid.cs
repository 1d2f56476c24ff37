using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;

namespace Grasshopper.UI.Grid;

/// <summary>
/// An orthogonal grid for an XY chart/graph.
/// </summary>
public class OrthoGrid
{
    /// <summary>
    /// Pixels per grid unit along x; zero until Setup runs, and Draw refuses to run while it or the
    /// y unit is zero.
    /// </summary>
    double _xu;
    double _yu;
    /// <summary>
    /// Screen position of the grid origin. It may lie outside the frame, in which case labels are
    /// clipped back inside.
    /// </summary>
    double _x0;
    double _y0;
    RectangleF _frame;

    /// <summary>
    /// Lines and labels are built lazily and cleared together by InvalidateStaleCaches whenever the
    /// mapping changes, so they always match the current frame, origin and unit.
    /// </summary>
    GridLine[] _xLines;
    GridLine[] _yLines;

    LabelCoverage _labels;

    // PUBLIC

    /// <summary>
    /// Create a new OrthoGrid.
    /// </summary>
    public OrthoGrid(AxisStyle xAxis, AxisStyle yAxis, LineStyle xLines, LineStyle yLines, MarkStyle marks)
    {
        XAxis = xAxis ?? AxisStyle.DefaultX;
        YAxis = yAxis ?? AxisStyle.DefaultY;
        XLines = xLines ?? LineStyle.Default;
        YLines = yLines ?? LineStyle.Default;
        Marks = marks ?? MarkStyle.Default;
    }

    /// <summary>
    /// Gets a default Orthogonal grid.
    /// </summary>
    public static OrthoGrid Default
    {
        get
        {
            return new OrthoGrid(
                AxisStyle.Default,
                AxisStyle.Default,
                LineStyle.Default,
                LineStyle.Default,
                MarkStyle.Default
            );
        }
    }

    /// <summary>
    /// Gets a tight Orthogonal grid.
    /// </summary>
    public static OrthoGrid DefaultTight
    {
        get
        {
            return new OrthoGrid(
                AxisStyle.DefaultTight,
                AxisStyle.DefaultTight,
                LineStyle.DefaultTight,
                LineStyle.DefaultTight,
                MarkStyle.Default
            );
        }
    }
    /// <summary>Settings for x-axis presentation.</summary>
    public AxisStyle XAxis { get; }
    /// <summary>Settings for y-axis presentation.</summary>
    public AxisStyle YAxis { get; }
    /// <summary>Settings for x-line presentation.</summary>
    public LineStyle XLines { get; }
    /// <summary>Settings for y-line presentation.</summary>
    public LineStyle YLines { get; }
    /// <summary>Settings for label presentation.</summary>
    public MarkStyle Marks { get; }

    /// <summary>
    /// Reports the smallest spacing between the first grid line and any other line, in grid values.
    /// It returns false before lines exist, and a single-line sequence leaves the results at
    /// positive infinity.
    /// </summary>
    public bool ResolveSnapping(out double x, out double y)
    {
        x = double.PositiveInfinity;
        y = double.PositiveInfinity;

        var xLines = _xLines;
        var yLines = _yLines;

        if (xLines == null || yLines == null)
            return false;

        var xa = xLines.Length > 0 ? xLines[0].Value.ToDouble() : 0.0;
        for (var i = 1; i < xLines.Length; i++)
            x = Math.Min(x, Math.Abs(xa - xLines[i].Value.ToDouble()));

        var ya = yLines.Length > 0 ? yLines[0].Value.ToDouble() : 0.0;
        for (var i = 1; i < yLines.Length; i++)
            y = Math.Min(y, Math.Abs(ya - yLines[i].Value.ToDouble()));

        return true;
    }
    /// <summary>
    /// A new OrthoGrid with the X-axis style set to the supplied value.
    /// </summary>
    public OrthoGrid WithXAxis(AxisStyle style)
    {
        return WithAxes(style, YAxis);
    }
    /// <summary>
    /// A new OrthoGrid with the Y-axis set to the supplied value.
    /// </summary>
    public OrthoGrid WithYAxis(AxisStyle style)
    {
        return WithAxes(XAxis, style);
    }
    /// <summary>
    /// A new OrthoGrid with the X- and Y-axis styles set to the supplied values.
    /// </summary>
    public OrthoGrid WithAxes(AxisStyle xStyle, AxisStyle yStyle)
    {
        return new OrthoGrid(
            xStyle ?? AxisStyle.DefaultX,
            yStyle ?? AxisStyle.DefaultY,
            XLines,
            YLines,
            Marks
        );
    }
    /// <summary>
    /// A new OrthoGrid with the X-lines style set to the supplied value.
    /// </summary>
    public OrthoGrid WithXLines(LineStyle style)
    {
        return WithLines(style, YLines);
    }
    /// <summary>
    /// A new OrthoGrid with the Y-line style set to the supplied value.
    /// </summary>
    public OrthoGrid WithYLines(LineStyle style)
    {
        return WithLines(XLines, style);
    }
    /// <summary>
    /// A new OrthoGrid with the X- and Y-lines styles set to the supplied values.
    /// </summary>
    public OrthoGrid WithLines(LineStyle xStyle, LineStyle yStyle)
    {
        return new OrthoGrid(
            XAxis,
            YAxis,
            xStyle ?? LineStyle.Default,
            yStyle ?? LineStyle.Default,
            Marks
        );
    }
    /// <summary>
    /// A new OrthoGrid with the mark style set to the supplied value.
    /// </summary>
    public OrthoGrid WithMarks(MarkStyle style)
    {
        return new OrthoGrid(
            XAxis,
            YAxis,
            XLines,
            YLines,
            style ?? MarkStyle.Default
        );
    }
    /// <summary>
    /// A new OrthoGrid with the X- and Y-axis colours set to the supplied values.
    /// </summary>
    public OrthoGrid WithAxisColours(Color xColour, Color yColour)
    {
        var xAxis = XAxis.WithColour(xColour);
        var yAxis = YAxis.WithColour(yColour);

        return WithAxes(xAxis, yAxis);
    }

    /// <summary>
    /// Convert grid coordinate to control coordinates.
    /// </summary>
    public void GridToControl(double x, double y, out double xʹ, out double yʹ)
    {
        // The y term is subtracted because screen y grows downwards. With _y0 = 200 and _yu = 50,
        // grid y = 2 maps to screen y 100.
        xʹ = _x0 + x * _xu;
        yʹ = _y0 - y * _yu;
    }
    /// <summary>
    /// Convert control coordinates to grid coordinates.
    /// </summary>
    public void ControlToGrid(double x, double y, out double xʹ, out double yʹ)
    {
        // This is the exact inverse of GridToControl, so a round trip returns the input apart from
        // floating-point rounding.
        xʹ = (x - _x0) / _xu;
        yʹ = -(y - _y0) / _yu;
    }

    /// <summary>
    /// Setup a coordinate system inside the supplied rectangle.
    /// </summary>
    /// <param name="frame">Screen frame for drawing.</param>
    /// <param name="origin">Screen position of the x- and y-origins.</param>
    /// <param name="unit">Size of the grid unit box (all coordinates are relative from the origin point).</param>
    public void Setup(RectangleF frame, PointF origin, SizeF unit)
    {
        if (frame.IsEmpty)
            throw new ArgumentException("Frame may not be empty.");

        if (unit.IsEmpty)
            throw new ArgumentException("Unit box may not be empty.");

        // Setup only replaces cached lines and labels when something differs, so calling it every
        // frame with unchanged values costs nothing.
        InvalidateStaleCaches(frame, origin.X, origin.Y, unit.Width, unit.Height);
    }

    /// <summary>
    /// Setup a coordinate system inside the supplied rectangle.
    /// </summary>
    /// <param name="frame">Screen frame for drawing.</param>
    /// <param name="xDomain">The x-interval to map to the frame parameter.</param>
    /// <param name="yDomain">The y-interval to map to the frame parameter.</param>
    public void Setup(
        RectangleF frame,
        (double From, double To) xDomain,
        (double From, double To) yDomain
    )
    {
        // A reversed domain (From > To) gives a negative span and therefore a mirrored axis. Only
        // a zero span is rejected.
        var xSpan = xDomain.To - xDomain.From;
        var ySpan = yDomain.To - yDomain.From;

        if (xSpan.Equals(0.0) || ySpan.Equals(0.0))
            throw new ArgumentException("Domains may not be zero-length.");

        // This is the fraction of the frame width at which grid zero lies. A domain of -2..8 gives
        // 0.2, and one that excludes zero gives a value outside 0..1.
        var xOrigin = -xDomain.From / xSpan;
        var yOrigin = -yDomain.From / ySpan;

        // Invert y-origin because screen space y coordinates are oriented downwards.
        yOrigin = 1.0 - yOrigin;

        // For a frame 400 wide and a domain of -2..8, the unit is 40 pixels per grid unit.
        var xUnit = frame.Width / xSpan;
        var yUnit = frame.Height / ySpan;

        var origin = frame.PointAt((float)xOrigin, (float)yOrigin);
        var unit = new SizeF((float)xUnit, (float)yUnit);

        Setup(frame, origin, unit);
    }

    void InvalidateStaleCaches(RectangleF frame, double originX, double originY, double unitX, double unitY)
    {
        // This uses exact equality, so any tiny floating-point change in origin or unit rebuilds
        // everything.
        if (
            _x0.Equals(originX) &&
            _y0.Equals(originY) &&
            _frame.Equals(frame) &&
            _xu.Equals(unitX) &&
            _yu.Equals(unitY))
        {
            return;
        }

        _xLines = null;
        _yLines = null;
        _labels = null;

        _xu = unitX;
        _yu = unitY;
        _frame = frame;
        _x0 = originX;
        _y0 = originY;
    }

    /// <summary>
    /// Draw the selected parts of the grid.
    /// </summary>
    public void Draw(Context context, GridElements elements)
    {
        // There is no point in attempting to draw without first setting up.
        if (_frame.IsZero || _xu.Equals(0.0) || _yu.Equals(0.0))
            throw new InvalidOperationException("You must first call Setup() prior to any Draw() calls.");

        // It's pointless drawing elements which are outside of the visible frame.
        if (ResolveVisibleFrame(context, _frame).IsEmpty)
            return;

        // Lines and axes are drawn before labels so the labels sit on top.
        DrawLinesAndAxes(context, elements);
        DrawLabels(context, elements);
    }

    // PRIVATE

    /// <summary>
    /// Return the portion of the frame which is visible on screen.
    /// </summary>
    static RectangleF ResolveVisibleFrame(Context context, RectangleF frame)
    {
        return frame;
    }

    void DrawLinesAndAxes(Context context, GridElements elements)
    {
        var hasLines = elements.HasFlag(GridElements.Lines);
        var hasAxes = elements.HasFlag(GridElements.Axes);

        if (!hasLines && !hasAxes)
            return;

        // Both directions are built together, because labels later read _yLines and _xLines.
        EnsureGridLines();

        GridLine xAxis = null;
        GridLine yAxis = null;

        foreach (var xLine in _xLines)
        {
            // Only the zero-valued line is kept as an axis, and only when axes are requested.
            // Otherwise it is drawn as an ordinary faded line.
            if (xLine.Value.IsZero && hasAxes)
                xAxis = xLine;

            else if (hasLines)
                DrawLine(context, xLine, XLines);
        }

        foreach (var yLine in _yLines)
        {
            if (yLine.Value.IsZero && hasAxes)
                yAxis = yLine;

            else if (hasLines)
                DrawLine(context, yLine, YLines);
        }

        // Axes are drawn after every grid line so they are never covered by one.
        if (xAxis != null)
            DrawAxis(context, xAxis, XAxis);

        if (yAxis != null)
            DrawAxis(context, yAxis, YAxis);
    }

    void EnsureGridLines()
    {
        if (_yLines == null)
            _yLines = CreateYLines();

        if (_xLines == null)
            _xLines = CreateXLines();
    }

    GridLine[] CreateXLines()
    {
        // Screen y is negated so the sequence runs in increasing value order. The parameter is
        // negated back when the line is placed.
        var seq = XLines.ComputeSequence(-_y0, _yu, -_frame.Bottom, -_frame.Top);
        var result = new GridLine[seq.Length];

        for (var i = 0; i < seq.Length; i++)
        {
            var item = seq[i];
            var y = -(float)item.Parameter;

            var from = new PointF(_frame.Left, y);
            var to = new PointF(_frame.Right, y);

            result[i] = new GridLine(item.Value, GridDirection.X, new LineF(from, to), item.Fade);
        }

        return result;
    }
    GridLine[] CreateYLines()
    {
        var seq = YLines.ComputeSequence(_x0, _xu, _frame.Left, _frame.Right);
        var result = new GridLine[seq.Length];

        for (var i = 0; i < seq.Length; i++)
        {
            var item = seq[i];
            var x = (float)item.Parameter;

            var from = new PointF(x, _frame.Bottom);
            var to = new PointF(x, _frame.Top);

            result[i] = new GridLine(item.Value, GridDirection.Y, new LineF(from, to), item.Fade);
        }

        return result;
    }
    void DrawLine(Context context, GridLine line, LineStyle lineStyle)
    {
        // Lines that have almost faded out are skipped rather than drawn with a near-invisible
        // pen.
        if (line.Fade < 0.01f)
            return;

        var pen = lineStyle.CreatePen(line.Fade);

        if (pen is null)
            return;

        context.Graphics.DrawLine(pen, line.Line);
        pen.Dispose();
    }
    void DrawAxis(Context context, GridLine axis, AxisStyle axisStyle)
    {
        // Don't draw anything unless the axis is visible.
        if (axis.Fade < 0.01f)
            return;
        
        // If the axis has the same colours, draw it all as a single axis.
        if (axisStyle.NegativeColour == axisStyle.PositiveColour)
        {
            var pen = axisStyle.CreatePositivePen();
            
            if (pen is not null)
            {
                context.Graphics.DrawLine(pen, axis.Line);
                pen.Dispose();
            }
            
            return;
        }
        
        // Otherwise, we need to split the line into the appropriate halves.
        var origin = new PointF((float)_x0, (float)_y0);
        
        // The axis is split at the screen origin, and either half can be null when the origin lies
        // at or beyond the frame edge.
        axis.Split(origin, out var minus, out var plus);
            
        if (minus is not null)
        {
            var pen = axisStyle.CreateNegativePen();
            
            if (pen is not null)
            {
                context.Graphics.DrawLine(pen, minus.Line);
                pen.Dispose();
            }
        }

        if (plus is not null)
        {
            var pen = axisStyle.CreatePositivePen();
            
            if (pen is not null)
            {
                context.Graphics.DrawLine(pen, plus.Line);
                pen.Dispose();
            }
        }
    }

    void DrawLabels(Context context, GridElements elements)
    {
        if (!elements.HasFlag(GridElements.Marks))
            return;

        EnsureGridLines();
        EnsureGridLabels();
        _labels?.Draw(context, _frame);
    }

    void EnsureGridLabels()
    {
        if (_labels != null)
            return;

        var font = StandardFonts.Sans(FontSize.Small, FontStyle.None);

        // FadeStart is twice FadeEnd, so labels begin fading at double the mark spacing and vanish
        // at the spacing itself.
        _labels = new LabelCoverage
        {
            FadeEnd = Marks.Spacing,
            FadeStart = Marks.Spacing * 2.0f,
        };

        CreateXLabels(font, _labels);
        CreateYLabels(font, _labels);
    }

    void CreateXLabels(Font font, LabelCoverage coverage)
    {
        // X labels are positioned along the vertical (Y-direction) lines, because each vertical
        // line marks an x value.
        var lines = _yLines;
        if (lines.IsNullOrEmpty()) return;

        // The base y-position of all labels.
        var y0 = (float)_y0;

        // Adjacent labels need a little extra padding to look decent.
        if (Marks.Position == MarkerPosition.Adjacent)
            y0 += 1.5f * font.Size;

        // The labels are held one font size inside the frame, so an off-screen origin still yields
        // visible labels.
        y0 = y0.Clip(
            _frame.Top + font.Size,
            _frame.Bottom - font.Size
        );

        // Stash some frequently used formats.
        var format = NumberFormat.Honest.Modify(fixedPositions: true);
        // The minimal format applies only when line frequency is 10.
        var minimalFormat = XLines.Frequency == 10 ? NumberFormat.Minimal : format;
        
        var size = new SizeF(Marks.Spacing, 0.0f);

        foreach (var line in lines)
        {
            var x = line.Line.X0;

            var text = line.Value.ToString(format, minimalFormat);
            var pos = new PointF(x, y0);

            // Labels are allowed to move only in y, so overlap resolution keeps them aligned with
            // their lines.
            var label = new Label(font, Marks.Colour, text, pos,
                LabelAlignment.Centre,
                LabelAlignment.Centre,
                size,
                LabelFreedom.Y
            );

            coverage.Inject(label);
        }
    }
    void CreateYLabels(Font font, LabelCoverage coverage)
    {
        // Y labels come from the horizontal (X-direction) lines.
        var lines = _xLines;
        if (lines.IsNullOrEmpty()) return;

        // The base x-position of all labels.
        var x0 = (float)_x0;

        // Adjacent labels need a little extra padding to look right.
        if (Marks.Position == MarkerPosition.Adjacent)
            x0 -= 1.0f * font.Size;

        x0 = x0.Clip(
            _frame.Left + font.Size,
            _frame.Right - font.Size
        );

        var ha = LabelAlignment.Centre;

        // Adjacent labels are horizontally flush to the location line.
        if (Marks.Position == MarkerPosition.Adjacent)
            ha = LabelAlignment.Far;

        // Stash some frequently used formats.
        var format = NumberFormat.Honest.Modify(fixedPositions: true);
        // This tests XLines.Frequency, the same as the x labels, not YLines.Frequency.
        var minimalFormat = XLines.Frequency == 10 ? NumberFormat.Minimal : format;
        var size = new SizeF(0.0f, Marks.Spacing);

        foreach (var line in lines)
        {
            var y = line.Line.Y0;

            var text = line.Value.ToString(format, minimalFormat);
            var pos = new PointF(x0, y);

            // Labels are allowed to move only in x.
            var label = new Label(font, Marks.Colour, text, pos,
                ha,
                LabelAlignment.Centre,
                size,
                LabelFreedom.X
            );

            coverage.Inject(label);
        }
    }
}
