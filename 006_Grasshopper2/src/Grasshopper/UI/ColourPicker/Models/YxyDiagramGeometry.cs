/*
 * Lays out a square CIE xyY chromaticity diagram inside a frame and paints its layers: grid,
 * spectral locus, Planckian locus with isotherms, and the sRGB gamut. The constructor squares the
 * frame, derives the Grid and YxyUnit rectangles, and maps every locus and the gamut into pixel
 * space through ColourConversions once. The draw methods only reuse those cached point arrays. The
 * two static Limit methods clamp chromaticity coordinates and need no instance; the spectrum
 * boundary they use is built once in unit coordinates and shared by every caller.
 */
using System;
using Eto.Drawing;
using MathNet.Numerics.LinearAlgebra;
using Rhino.Collections;
using Rhino.Geometry;
using Grasshopper.Api;
using Grasshopper.Geometry.SpatialTree;
using Grasshopper.PriviZa;
using Grasshopper.Types.Colour;
using Grasshopper.Extensions;
using Grasshopper.Geometry;
using Curve = Rhino.Geometry.Curve;

namespace Grasshopper.UI.ColourPicker.Models
{
  public sealed class YxyDiagramGeometry
  {
    /// <summary>
    /// Grid offsets and label steps are in ninths of the frame: the grid starts one ninth in and is
    /// eight ninths wide.
    /// </summary>
    private const float OneNinth = 1.0f / 9.0f;


    // Diagram container
    public RectangleF Frame { get; }

    // Inner dimensions
    public RectangleF Grid { get; }

    // Maps to the xyY unit square
    public RectangleF YxyUnit { get; }


    // RGB gamut vertices
    public PointF GamutRed => _gamut[0];
    public PointF GamutGreen => _gamut[1];
    public PointF GamutBlue => _gamut[2];


    // Planckian locus end points
    public PointF PlanckThousand => _planckianLocus[0];
    public PointF PlanckInfinity => _planckianLocus.Last();

    // Cached geometry
    private static Curve _spectrumBoundary;
    private readonly PointF[] _spectralLocus;
    private readonly PointF[] _planckianLocus;
    private readonly ColourConversions.SpectralLocus[] _spectralLoci;
    private readonly ColourConversions.PlanckianLocus[] _planckianLoci;
    private readonly PointF[] _gamut;

    // Cached brushes and fills
    private static readonly Motif _hatchGamut =
      new Motif(MotifFlavour.Lines, MotifStrength.Medium, new Color(0, 0, 0, 0.1f));

    private static readonly Motif _hatchTriangle =
      new Motif(MotifFlavour.Lines, MotifStrength.Medium, new Color(0, 0, 0, 0.2f));

    /// <summary>
    /// Leaves (x, y) unchanged when it lies inside or on the closed spectral-locus curve, within a
    /// 0.0001 tolerance; otherwise it snaps to the closest point on that curve. Returns true when
    /// the point was moved.
    /// </summary>
    public static bool LimitChromaticityToSpectrum(float x, float y, out float xm, out float ym)
    {
      if (_spectrumBoundary is null)
      {
        var points = ColourConversions.MapYxySpectralLocus(new RectangleF(0, 0, 1, 1));
        var poly = new Polyline();
        foreach (var point in points)
          poly.Add(point.X, 1 - point.Y, 0);
        // Repeating the first point closes the polyline, which the containment test needs.
        poly.Add(poly[0]);
        _spectrumBoundary = new PolylineCurve(poly);
      }

      xm = x;
      ym = y;

      var pt = new Point3d(x, y, 0);
      if (_spectrumBoundary.Contains(pt, Plane.WorldXY, 0.0001) is PointContainment.Outside)
      {
        _spectrumBoundary.ClosestPoint(pt, out var t);
        pt = _spectrumBoundary.PointAt(t);
        xm = (float) pt.X;
        ym = (float) pt.Y;
      }

      // Exact float comparison: any change made by the snap counts as limited.
      return !x.Equals(xm) || !y.Equals(ym);
    }

    /// <summary>
    /// Keeps a chromaticity inside the drawn grid: x + y is held to 1.1, then x is clipped to
    /// 0..0.8 and y to 0..0.9. Example: (0.7, 0.6) sums to 1.3, projects onto the cut line at (0.6,
    /// 0.5), and passes both clips, so it returns true.
    /// </summary>
    public static bool LimitChromaticityToGrid(float x, float y, out float xm, out float ym)
    {
      var x0 = x;
      var y0 = y;

      if (x + y > 1.1f)
      {
        var line = new LinearSegment(0, 1.1, 1.1, 0);
        var locus = new Locus(x, y, 0);
        locus = line.ClosestPoint(locus);
        x = (float) locus.X;
        y = (float) locus.Y;
      }

      xm = x.Clip(0.0f, 0.8f);
      ym = y.Clip(0.0f, 0.9f);

      return !x0.Equals(xm) || !y0.Equals(ym);
    }

    public YxyDiagramGeometry(RectangleF frame)
    {
      if (frame.Width <= 0 || frame.Height <= 0)
        throw new ArgumentException("Frame must have positive width and height.");

      // The diagram requires a square, so any other frame is reduced with ToInnerSquare before
      // anything is derived from it.
      if (!frame.Height.Equals(frame.Width))
        frame = frame.ToInnerSquare();
      Frame = frame;
      // Example: a 900 x 900 frame at the origin gives Grid x 100..900, y 0..900, and YxyUnit at
      // (100, -100) sized 1000 x 1000. The grid then shows chromaticity x 0..0.8 and y 0..0.9,
      // matching the clip ranges in LimitChromaticityToGrid.
      Grid = new RectangleF(frame.PointAt(OneNinth, 0), new SizeF(8.0f / 9.0f, 1) * frame.Size);
      YxyUnit = new RectangleF(Grid.PointAt(0, -OneNinth), new SizeF(10.0f / 9.0f, 10.0f / 9.0f) * frame.Size);

      // All loci are mapped into YxyUnit here, so the draw methods do no colour conversion.
      _spectralLoci = ColourConversions.MapYxySpectralLoci(YxyUnit);
      _spectralLocus = ColourConversions.MapYxySpectralLocus(YxyUnit);
      _planckianLoci = ColourConversions.MapYxyPlanckianLoci(YxyUnit);
      _planckianLocus = ColourConversions.MapYxyPlanckianLocus(YxyUnit);

      ColourConversions.MapYxyRgbGamut(YxyUnit, out var r, out var g, out var b);
      _gamut = new[] {r, g, b};
    }

    /// <summary>
    /// Uses one pen for both major and minor lines.
    /// </summary>
    public void DrawGrid(Context context, Pen border, Pen line) => DrawGrid(context, border, line, line);
    public void DrawGrid(Context context, Pen border, Pen majorLine, Pen minorLine)
    {
      // A null minor pen becomes transparent, so odd-numbered lines draw nothing.
      minorLine ??= Pens.Transparent;

      var path = new GraphicsPath();
      // This triangle is the grid corner where x + y > 1.1, the same region
      // LimitChromaticityToGrid cuts away.
      path.AddLines(
        Grid.PointAt(1, 0),
        Grid.PointAt(1, 2.0f / 3.0f),
        Grid.PointAt(1.0f / 4.0f, 0),
        Grid.PointAt(1, 0));

      context.Graphics.FillMotif(path, _hatchTriangle);
      path.Dispose();

      for (var i = 1; i < 16; ++i)
      {
        var p0 = Grid.PointAt(i / 16.0f, 1);
        var p1 = Grid.PointAt(i / 16.0f, 0);

        if (i % 2 == 0)
        {
          context.Graphics.DrawLine(majorLine, p0, p1);
        }
        else
        {
          context.Graphics.DrawLine(minorLine, p0, p1);
        }
      }

      for (var i = 1; i < 18; ++i)
      {
        var p0 = Grid.PointAt(0, i / 18.0f);
        var p1 = Grid.PointAt(1, i / 18.0f);
        if (i % 2 == 0)
        {
          context.Graphics.DrawLine(majorLine, p0, p1);
        }
        else
        {
          context.Graphics.DrawLine(minorLine, p0, p1);
        }
      }

      // Traces the diagonal first, then the full rectangle, and ends back at the diagonal's lower
      // end so the right edge is covered on both sides of it.
      PointF[] polygon =
      {
        Grid.PointAt(+1 / 4.0f, 0),
        Grid.PointAt(+1 / 1.0f, 2 / 3.0f),
        Grid.PointAt(+1 / 1.0f, 1),
        Grid.PointAt(+0 / 1.0f, 1),
        Grid.PointAt(+0 / 1.0f, 0),
        Grid.PointAt(+1 / 1.0f, 0),
        Grid.PointAt(+1 / 1.0f, 2 / 3.0f)
      };

      context.Graphics.DrawLines(border, polygon);
    }

    public void DrawGridLabels(Context context, Font font, Color colour)
    {
      if (font is null)
        return;
      if (colour.A < 0.01f)
        return;

      var padding = new SizeF(font.Size * 0.25f, 0);
      // Ten labels from 0.9 at the top to 0.0 at the bottom, each one ninth of the grid height
      // (0.1 in y) apart, right-aligned a quarter font size left of the grid.
      for (var i = 0; i <= 9; ++i)
      {
        var text = $"{(9.0 - i) / 10.0:0.0}";
        var p = Grid.PointAt(0, i * OneNinth) - padding;
        context.Graphics.DrawAnchoredText(
          font, colour, text,
          TextAnchor.CentreRight,
          p
        );
      }
    }

    /// <summary>
    /// The texture brush is laid over the whole YxyUnit square, but only the area inside the closed
    /// spectral locus is filled.
    /// </summary>
    public void DrawDiagramFill(Context context, Bitmap texture)
    {
      if (texture is null)
        return;

      var path = new GraphicsPath();
      path.AddLines(_spectralLocus);
      path.CloseFigure();

      var bounds = YxyUnit;
      var warp = 0;

      var brush = GraphicsExtensionMethods.PaddedTextureBrush(texture, 1.0f, bounds, warp);
      context.Graphics.FillPath(brush, path);
      brush.Dispose();
      path.Dispose();
    }

    /// <summary>
    /// The curve is drawn solid, and the straight closing segment between its first and last points
    /// is dotted.
    /// </summary>
    public void DrawSpectralLocus(Context context, float width, Color colour)
    {
      if (width <= 0)
        return;
      if (colour.A < 0.01f)
        return;

      var curvePen = new Pen(colour, width);
      var lashPen = new Pen(colour, width);
      lashPen.SetDash(1, 1);
      lashPen.LineCap = PenLineCap.Round;
      context.Graphics.DrawLines(curvePen, _spectralLocus);
      context.Graphics.DrawLine(lashPen, _spectralLocus[0], _spectralLocus.Last());
      curvePen.Dispose();
      lashPen.Dispose();
    }

    /// <summary>
    /// Each spectral point gets a tick of 0.75 × font size centred on it along its Angle (in
    /// degrees, converted to radians). Its label sits one full tick length from the point in that
    /// direction.
    /// </summary>
    public void DrawSpectralLoci(Context context, Font font, Color colour)
    {
      if (font is null)
        return;
      if (colour.A < 0.01f)
        return;

      var scale = 0.75f * font.Size;
      foreach (var spectralLocus in _spectralLoci)
      {
        var location = spectralLocus.Location;
        var opposite = new SizeF(
          scale * (float) Math.Cos(Math.PI / 180.0 * spectralLocus.Angle),
          scale * (float) Math.Sin(Math.PI / 180.0 * spectralLocus.Angle));

        var p0 = location - 0.5f * opposite;
        var p1 = location + 0.5f * opposite;

        context.Graphics.DrawLine(colour, p0, p1);
        context.Graphics.DrawAngledText(
          font, colour, spectralLocus.Value.ToString(),
          location + opposite,
          opposite);
      }
    }

    /// <summary>
    /// A half-ellipse as wide as the distance between the locus end points and 6% of that tall on
    /// each side. It fades from darkness to clear and is placed at the first locus point with a
    /// fixed -25 degree rotation, not one derived from the end points.
    /// </summary>
    public void DrawPurpleShadow(Context context, float darkness = 0.08f)
    {
      var wavelength = _spectralLocus[0].Distance(_spectralLocus.Last());
      var ellipse = new RectangleF(0, -0.06f * wavelength, wavelength, 0.12f * wavelength);
      var path = new GraphicsPath();
      path.AddArc(ellipse, 0, 180);
      path.CloseFigure();
      var brush = new LinearGradientBrush(
        new Color(0, 0, 0, darkness),
        new Color(0, 0, 0, 0),
        ellipse.MiddleLeft,
        ellipse.BottomLeft);
      brush.Wrap = GradientWrapMode.Pad;
      using (context.Graphics.SaveTransformState())
      {
        context.Graphics.TranslateTransform(_spectralLocus[0]);
        context.Graphics.RotateTransform(-25);
        context.Graphics.FillPath(brush, path);
      }
      path.Dispose();
      brush.Dispose();
    }


    /// <summary>
    /// The dashed locus uses a gradient along the straight chord from the 1000 K end to the
    /// infinity end. Each isotherm takes the colour at its location's projection onto that chord,
    /// so the lines and labels match the curve's colouring. Labels are skipped only when the font
    /// is null.
    /// </summary>
    public void DrawPlanckianLocus(Context context, Font font, float width, Color colour1000, Color colourInfinite)
    {
      var finite = _planckianLocus[0];
      var infinite = _planckianLocus.Last();

      var brush = new LinearGradientBrush(colour1000, colourInfinite, finite, infinite);
      var pen = new Pen(brush, width);
      pen.SetDash(2, 2);
      context.Graphics.DrawLines(pen, _planckianLocus);
      pen.Dispose();
      brush.Dispose();

      var line = new LinearSegment(finite.X, finite.Y, infinite.X, infinite.Y);

      foreach (var iso in _planckianLoci)
      {
        var t = (float) line.ClosestParameter(new Locus(iso.Location.X, iso.Location.Y, 0));
        var colour = colour1000.MoveTo(colourInfinite, t, true);
        var pen1 = new Pen(colour, width);
        context.Graphics.DrawLine(pen1, iso.Iso0, iso.Iso1);
        pen1.Dispose();
      }

      // Text labels
      if (font is not null)
      {
        foreach (var iso in _planckianLoci)
        {
          var text = $"{iso.Value} K";
          // int.MaxValue is the marker for infinite temperature.
          if (iso.Value == int.MaxValue)
            text = "∞";
          var location = iso.Iso0;
          var opposite = -iso.Iso0.SizeTo(iso.Iso1);
          // Labels at 3000 K or below, and the infinity label, move to the other end of their
          // isotherm and face the opposite way.
          if (iso.Value <= 3000 || iso.Value == int.MaxValue)
          {
            location = iso.Iso1;
            opposite *= -1;
          }
          var t = (float) line.ClosestParameter(new Locus(iso.Location.X, iso.Location.Y, 0));
          var colour = colour1000.MoveTo(colourInfinite, t, true);
          context.Graphics.DrawAngledText(
            font, colour, text,
            location + 0.1f * opposite,
            opposite
          );
        }
      }
    }

    /// <summary>
    /// With a transparent label colour (alpha exactly 0) or no font, the closed triangle is drawn.
    /// Otherwise the label is centred on the red–blue edge at that edge's angle, and the edge is
    /// left open for 1.1 × the text width around it.
    /// </summary>
    public void DrawGamutBoundary(Context context, Pen edge, Color labelColour, Font font)
    {
      var a = _gamut[0]; // GamutRed
      var b = _gamut[1]; // GamutGreen
      var c = _gamut[2]; // GamutBlue

      if (labelColour.A.Equals(0f) || font is null)
      {
        context.Graphics.DrawLines(edge, a, b, c, a);
        return;
      }

      var angle = (float) (180.0 / Math.PI * Math.Atan2(a.Y - c.Y, a.X - c.X));
      var middle = 0.5f * _gamut[0] + 0.5f * _gamut[2];
      context.Graphics.DrawAngledText(font, labelColour, @"sRGB Gamut", TextAnchor.CentreMiddle, middle, angle);

      var size = context.Graphics.MeasureString(font, @"sRGB Gamut");
      var direction = new SizeF(a.X - c.X, a.Y - c.Y);
      direction = size.Width * 0.55f * direction.Unitize();
      var topRight = middle - direction;
      var bottomLeft = middle + direction;
      context.Graphics.DrawLines(edge, topRight, c, b, a, bottomLeft);
    }

    /// <summary>
    /// The path holds the spectral-locus outline and the gamut triangle as two closed figures. Only
    /// the exact default strength 0.1 reuses the cached medium hatch; any other value builds a weak
    /// hatch at that alpha.
    /// </summary>
    public void DrawGamutExcession(Context context, float strength = 0.1f)
    {
      var path = new GraphicsPath();
      path.AddLines(_spectralLocus);
      path.CloseFigure();
      path.AddLines(_gamut);
      path.CloseFigure();
      if (strength.Equals(0.1f))
        context.Graphics.FillMotif(path, _hatchGamut);
      else
        context.Graphics.FillMotif(path, MotifFlavour.Lines, MotifStrength.Weak, new Color(0, 0, 0, strength));
      path.Dispose();
    }
  }
}
