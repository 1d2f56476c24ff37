/*
 * Draws a value grid inside a world-space rectangle that maps an x range onto its width and a y
 * range onto its height. Draw measures the screen scale at the rectangle point farthest from the
 * camera, turns the pixel density into a value step and rounds it to a 1-2-5 step. DrawGridLines
 * then draws the lines, the zero lines and the outline with the thick pen. Its labels go through
 * one Text2dCollection per call, so a label from either axis is dropped when it overlaps an
 * earlier one.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Rhino.Display;
using Rhino.Geometry;
using STD = System;

namespace DisplayComponents.Graphing;

internal sealed class GraphGrid2D
{
    public readonly Rectangle3d _boundary;

    private readonly Polyline _outline;
    private readonly Interval _domain;
    private readonly Interval _codomain;
    private readonly int _density;

    public GraphGrid2D(Rectangle3d boundary, Interval xRange, Interval yRange, int density)
    {
        _boundary = boundary;
        _outline = boundary.ToPolyline();
        _domain = xRange;
        _codomain = yRange;
        _density = density;
    }

    public void Draw(DisplayPipeline pipeline, Color colour, float thick, float thin)
    {
        var viewport = pipeline.Viewport;

        // Starts at the centre and keeps whichever corner is farther from the camera. In
        // perspective, that point has the fewest pixels per unit, so the spacing found there keeps
        // lines at least _density pixels apart everywhere nearer.
        var p = _boundary.Center;
        var d = p.DistanceTo(viewport.CameraLocation);
        for (var i = 0; i < 4; i++)
        {
            var q = _boundary.Corner(i);
            var e = q.DistanceTo(viewport.CameraLocation);
            if (e > d)
            {
                p = q;
                d = e;
            }
        }

        viewport.GetWorldToScreenScale(p, out var pointDimensionsPerPixel);
        if (pointDimensionsPerPixel <= 0)
            return;

        // The out value is pixels per world unit, so this is the world length spanning _density
        // pixels. Multiplying by value-per-world gives the value step: density 50, 10 px per unit,
        // and range 20 over width 10 gives 5 × 2 = 10.
        var pixelsPerPoint = _density / pointDimensionsPerPixel;
        var xScale = _domain.Length / _boundary.Width;
        var yScale = _codomain.Length / _boundary.Height;
        var xSpacing = pixelsPerPoint * xScale;
        var ySpacing = pixelsPerPoint * yScale;

        var xSpacingVal = MakeNiceNumber(xSpacing);
        var ySpacingVal = MakeNiceNumber(ySpacing);

        DrawGridLines(pipeline, xSpacingVal, ySpacingVal, colour,
            (int)STD::Math.Round(thick),
            (int)STD::Math.Round(thin));
    }

    /// <summary>
    /// Example: 0.034 has exponent -2 and fraction 3.4, which is below 3.5, so the step is 2 ×
    /// 10^-2 = 0.02. An input of 8 has fraction 8 and becomes 10. Non-positive input returns 0.
    /// </summary>
    private static double MakeNiceNumber(double val)
    {
        if (val <= 0) return 0;

        // A “nice” step = d * 10^t, where d ∈ {1,2,5} and t ∈ ℤ.
        var expVal = STD::Math.Floor(STD::Math.Log10(val));
        var fraction = val / STD::Math.Pow(10, expVal);

        double niceFraction;
        if (fraction < 1.5)
            niceFraction = 1;
        else if (fraction < 3.5)
            niceFraction = 2;
        else if (fraction < 7.5)
            niceFraction = 5;
        else
            niceFraction = 10;

        return niceFraction * STD::Math.Pow(10, expVal);
    }

    private void DrawGridLines(DisplayPipeline dp,
        double xSpacingVal, double ySpacingVal,
        Color colour, int thick, int thin)
    {
        var pen = colour.ToGdi();
        var labels = new Text2dCollection(
            StandardFonts.Mono(FontSize.Normal, FontStyle.None).FamilyName, 20, 8);

        // These are the first and last multiples of the step inside the range. The 1e-9 slack
        // keeps the last line when repeated addition drifts slightly past xEnd.
        var xStart = STD::Math.Ceiling(_domain.T0 / xSpacingVal) * xSpacingVal;
        var xEnd = STD::Math.Floor(_domain.T1 / xSpacingVal) * xSpacingVal;
        for (var xt = xStart; xt <= xEnd + 1e-9; xt += xSpacingVal)
        {
            var t = (xt - _domain.T0) / _domain.Length;
            var pt0 = _boundary.PointAt(t, 0);
            var pt1 = _boundary.PointAt(t, 1);

            if (STD::Math.Abs(xt) < 1e-8)
                dp.DrawLine(pt0, pt1, pen, thick);
            else
                dp.DrawLine(pt0, pt1, pen, thin);

            var ln = new Line(pt0, pt1);
            // A label is tried first beyond the start of the line, and then beyond its other end
            // if that spot is off screen or overlapped.
            if (!DrawGridLabel(dp, ln, xt, pen, labels))
            {
                DrawGridLabel(dp, new Line(pt1, pt0), xt, pen, labels);
            }
        }

        var yStart = STD::Math.Ceiling(_codomain.T0 / ySpacingVal) * ySpacingVal;
        var yEnd = STD::Math.Floor(_codomain.T1 / ySpacingVal) * ySpacingVal;
        for (var yt = yStart; yt <= yEnd + 1e-9; yt += ySpacingVal)
        {
            var t = (yt - _codomain.T0) / _codomain.Length;
            var pt0 = _boundary.PointAt(0, t);
            var pt1 = _boundary.PointAt(1, t);

            if (STD::Math.Abs(yt) < 1e-8)
                dp.DrawLine(pt0, pt1, pen, thick);
            else
                dp.DrawLine(pt0, pt1, pen, thin);

            var ln = new Line(pt0, pt1);
            if (!DrawGridLabel(dp, ln, yt, pen, labels))
            {
                DrawGridLabel(dp, new Line(pt1, pt0), yt, pen, labels);
            }
        }

        dp.DrawPolyline(_outline, pen, thick);
    }

    private bool DrawGridLabel(DisplayPipeline dp, Line line, double value,
        System.Drawing.Color colour, Text2dCollection labels)
    {
        var vp = dp.Viewport;
        var pt = line.From;
        if (!vp.GetWorldToScreenScale(pt, out var scale))
            return false;

        // Nudge a few px outside width/height along the grid line.
        var dir = line.UnitTangent * 30d / scale;
        pt -= dir;

        if (!vp.IsVisible(pt))
            return false;

        var pix = vp.WorldToClient(pt);
        var isZeroLabel = STD::Math.Abs(value) < 1e-8;
        // Zero labels are forced past the overlap test. The format prints up to eight decimals
        // without trailing zeros.
        return labels.Add(dp, value.ToString("0.########"), colour, pix, isZeroLabel, true);
    }
}
