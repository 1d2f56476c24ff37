using System;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System.Collections.Generic;
using Grasshopper2.Extensions;
using FontHelper = Grasshopper2.Eto.Drawing.StandardFonts;

namespace Grasshopper2.Display;

/// <summary>
/// Represents a bounded rectangular plane in 3D space that has a mapping described by two intervals.
/// </summary>
public sealed class GridPlane3d
{
  /// <summary>
  /// The boundary of this grid surface. Guaranteed to be tileable, i.e. the domain and codomain
  /// values of the surface are basically ordinates of the rectangle plane. Units in document space.
  /// </summary>
  public readonly Rectangle3d Boundary;

  /// <summary>
  /// The domain of the grid. Units in document space.
  /// </summary>
  public readonly Interval Domain;

  /// <summary>
  /// The codomain of the grid. Units in document space.
  /// </summary>
  public readonly Interval Codomain;

  /// <summary>
  /// Draw order for labels; each label gets a lower value than the one before, so lines yielded
  /// earlier (coarser magnitudes) win when labels overlap.
  /// </summary>
  int _weight;

  /// <summary>
  /// Creates a new instance of a grid surface.
  /// </summary>
  /// <param name="boundary"></param>
  /// <param name="domain"></param>
  /// <param name="codomain"></param>
  public GridPlane3d(Rectangle3d boundary, Interval domain, Interval codomain)
  {
    Boundary = boundary;
    Domain = domain;
    Codomain = codomain;
  }

  /// <summary>
  /// Attempts to trim the boundary of this grid plane to the view frustum.
  /// </summary>
  /// <param name="viewport"></param>
  /// <returns>
  /// <para>A new grid plane, where its boundary is the intersection between the original boundary and
  /// the view frustum. The Domain and Codomain are fitted to the trimmed boundary.</para>
  /// <para>If this operation did not result in a clipped grid, <b>this instance</b> is returned.</para>
  /// <para>If the operation failed, <c>null</c> is returned.</para>
  /// </returns>
  public GridPlane3d TrimToView(RhinoViewport viewport)
  {
    // With three or more corners visible the plane is treated as fully on screen and left
    // untrimmed.
    int visibleCorners = 0;
    for (int i = 0; i < 4; i++)
    {
      if (viewport.IsVisible(Boundary.Corner(index: i)))
        visibleCorners++;
    }

    if (visibleCorners >= 3)
      return this;

    // Get frustum segments.
    var port = viewport.Bounds;
    // Each client corner maps to a world line through the frustum; these are its four corner rays.
    Line[] viewportSegments = new[]
    {
      viewport.ClientToWorld(new System.Drawing.Point(x: port.Left, y: port.Top)),
      viewport.ClientToWorld(new System.Drawing.Point(x: port.Right, y: port.Top)),
      viewport.ClientToWorld(new System.Drawing.Point(x: port.Right, y: port.Bottom)),
      viewport.ClientToWorld(new System.Drawing.Point(x: port.Left, y: port.Bottom)),
    };

    // Get the plane.
    var thisPlane = Boundary.Plane;
    // Starts as an inverted interval so the first hit sets both ends; if no ray hits the plane, T0
    // stays infinite.
    var gridX = new Interval(double.PositiveInfinity, double.NegativeInfinity);
    var gridY = new Interval(double.PositiveInfinity, double.NegativeInfinity);

    for (int i = 0; i < viewportSegments.Length; i++)
    {
      if (Intersection.LinePlane(viewportSegments[i], thisPlane, out double t))
      {
        var point = viewportSegments[i].PointAt(t);
        thisPlane.ClosestParameter(point, out double x, out double y);
        gridX.T0 = Math.Min(gridX.T0, x);
        gridX.T1 = Math.Max(gridX.T1, x);
        gridY.T0 = Math.Min(gridY.T0, y);
        gridY.T1 = Math.Max(gridY.T1, y);
      }
    }

    if (double.IsInfinity(gridX.T0) || double.IsInfinity(gridY.T0))
      return null;

    // We have more work to do. The grid trimmed UV can be outside of the grid boundary.
    gridX = Interval.FromIntersection(gridX, Boundary.X);
    gridY = Interval.FromIntersection(gridY, Boundary.Y);

    if (!gridX.IsValid || !gridY.IsValid)
      return null;

    var boundary = new Rectangle3d(Boundary.Plane, gridX, gridY);

    var domain = TrimInterval(originalEdge: Boundary.X, trimmedEdge: gridX, originalInterval: Domain);
    var codomain = TrimInterval(originalEdge: Boundary.Y, trimmedEdge: gridY, originalInterval: Codomain);

    return new GridPlane3d(boundary, domain, codomain);
  }

  /// <summary>
  /// Maps the trimmed edge proportionally onto the value interval. Edge 0..10 trimmed to 2..5 with
  /// domain 0..100 gives 20..50.
  /// </summary>
  static Interval TrimInterval(Interval originalEdge, Interval trimmedEdge, Interval originalInterval)
  {
    double normT0 = originalEdge.NormalizedParameterAt(trimmedEdge.T0);
    double normT1 = originalEdge.NormalizedParameterAt(trimmedEdge.T1);
    return new Interval(originalInterval.ParameterAt(normT0), originalInterval.ParameterAt(normT1));
  }

  /// <summary>
  /// Draws this grid plane into a display pipeline.
  /// </summary>
  /// <param name="pipeline"></param>
  /// <param name="colour"></param>
  /// <param name="thick"></param>
  /// <param name="thin"></param>
  /// <param name="drawLabels"></param>
  public void Draw(DisplayPipeline pipeline, global::Eto.Drawing.Color colour, float thick, float thin, double minSpacing = 15, double maxSpacing = 30, bool drawLabels = true)
  {
    float dpiScale = pipeline.DpiScale;
    // Spacing limits are given in logical pixels and scaled to device pixels here.
    minSpacing *= dpiScale;
    maxSpacing *= dpiScale;

    var gdiColor = colour.ToGdi();
    var labels = new Text2dCollection(FontHelper.Mono(Grasshopper2.Eto.Drawing.FontSize.Normal, global::Eto.Drawing.FontStyle.None).FamilyName, (int)(10 * dpiScale), (int)(2 * dpiScale));
    var viewport = pipeline.Viewport;

    // Reset before each axis so both axes start their label order at the same top value.
    _weight = int.MaxValue;
    foreach (var (line, value, strength) in GenerateZoomAwareGridLines(lowerEdge: new Line(Boundary.Corner(0), Boundary.Corner(1)), upperEdge: new Line(Boundary.Corner(3), Boundary.Corner(2)), domain: Domain, viewport: pipeline.Viewport, spacing: (minSpacing, maxSpacing)))
    {
      var col = gdiColor;
      // Fading lines lower only the alpha, keeping the RGB of the base colour.
      if (strength < 1)
        col = System.Drawing.Color.FromArgb((int)(strength * col.A), col);

      // The zero line is drawn thick; the tolerance absorbs floating-point drift from i * mag.
      if (Math.Abs(value) < 1e-12)
        pipeline.DrawLine(line, col, (int)thick);
      else
        pipeline.DrawLine(line, col, (int)thin);

      if (drawLabels)
      {
        // The label goes at whichever end is on screen; reversing the line makes DrawGridLabel
        // step outward from that end.
        if (viewport.IsVisible(line.From))
          DrawGridLabel(pipeline, viewport, line, value, col, labels);
        else if (viewport.IsVisible(line.To))
          DrawGridLabel(pipeline, viewport, new Line(from: line.To, to: line.From), value, col, labels);
      }
    }

    _weight = int.MaxValue;
    foreach (var (line, value, strength) in GenerateZoomAwareGridLines(lowerEdge: new Line(Boundary.Corner(0), Boundary.Corner(3)), upperEdge: new Line(Boundary.Corner(1), Boundary.Corner(2)), domain: Codomain, viewport: pipeline.Viewport, spacing: (minSpacing, maxSpacing)))
    {
      var col = gdiColor;
      if (strength < 1)
        col = System.Drawing.Color.FromArgb((int)(strength * col.A), col);

      if (Math.Abs(value) < 1e-12)
        pipeline.DrawLine(line, col, (int)thick);
      else
        pipeline.DrawLine(line, col, (int)thin);

      if (drawLabels)
      {
        if (viewport.IsVisible(line.From))
          DrawGridLabel(pipeline, viewport, line, value, col, labels);
        else if (viewport.IsVisible(line.To))
          DrawGridLabel(pipeline, viewport, new Line(from: line.To, to: line.From), value, col, labels);
      }
    }

    labels.Draw(pipeline);
    // The border is drawn last, thick, over the grid lines.
    pipeline.DrawLine(Boundary.Corner(0), Boundary.Corner(1), gdiColor, (int)thick);
    pipeline.DrawLine(Boundary.Corner(1), Boundary.Corner(2), gdiColor, (int)thick);
    pipeline.DrawLine(Boundary.Corner(2), Boundary.Corner(3), gdiColor, (int)thick);
    pipeline.DrawLine(Boundary.Corner(3), Boundary.Corner(0), gdiColor, (int)thick);
  }

  void DrawGridLabel(DisplayPipeline pipeline, RhinoViewport viewport, Line line, double value, System.Drawing.Color colour, Text2dCollection labels)
  {
    Point3d startPoint = line.From;
    if (!viewport.GetWorldToScreenScale(startPoint, out double scale))
      return;
    // Converts a 30-pixel offset into world units at that point, placing the label just beyond the
    // line end.
    Vector3d vector = (line.UnitTangent * 30) / scale;
    startPoint -= vector;

    if (!viewport.IsVisible(startPoint))
      return;

    var screenPoint = viewport.WorldToClient(startPoint);

    var valStr = value.ToString("0.######");
    labels.Add(pipeline, valStr, colour, screenPoint, _weight--);
  }

  /// <summary>
  /// Computer graphic helper gernerator method, which yiels the grid lines and label strengths based on zoom level.
  /// </summary>
  public static IEnumerable<(Line line, double value, double strength)> GenerateZoomAwareGridLines(Line lowerEdge, Line upperEdge, Interval domain, RhinoViewport viewport, (double min, double max) spacing)
  {
    // The screen scale is sampled once at the plane centre, so perspective differences across the
    // plane are ignored.
    Point3d globalPoint = lowerEdge.PointAt(0.5) / 2 + upperEdge.PointAt(0.5) / 2;

    if (!viewport.GetWorldToScreenScale(globalPoint, out double fac))
      yield break;

    double scaleFactor = 1;
    // Convert domain units into document units along the lower edge.
    scaleFactor /= domain.Length / lowerEdge.Length;
    // Convert document units into screen pixels.
    scaleFactor *= fac;

    foreach (var pair in IterateFromLargeToSmall(domain))
    {
      double tex1 = pair.value;
      double magnitude = pair.magnitude;

      double unitTex = domain.NormalizedParameterAt(tex1);

      var line = new Line(lowerEdge.PointAt(unitTex), upperEdge.PointAt(unitTex));
      // Pixel gap between neighbouring lines of this magnitude; the zero line has infinite
      // magnitude and is always full strength.
      double idealSpacing = Math.Abs(magnitude * scaleFactor);

      double strength = 1;
      if (idealSpacing < spacing.min)
        break;
      if (idealSpacing < spacing.max)
        strength = (idealSpacing - spacing.min) / (spacing.max - spacing.min);

      yield return (line, tex1, strength);
    }
  }

  /// <summary>
  /// Computer graphic helper generator, which yiels iterated labels. Expored as method mainly for testing purposes.
  /// </summary>
  public static IEnumerable<(double value, double magnitude)> IterateFromLargeToSmall(Interval interval)
  {
    // Works on the local copy; a reversed interval is scanned low to high.
    interval.MakeIncreasing();

    if (interval.Length < 1e-32)
      yield break;

    // Zero is yielded first with infinite magnitude so it is always kept and never skipped by the
    // spacing cutoff.
    if (interval.IncludesParameter(0))
      yield return (0, double.PositiveInfinity);

    double greatestMagnitude = Math.Max(Math.Abs(interval.T0), Math.Abs(interval.T1));
    // Starts at the power of ten at or above the largest bound; for 0..350 it is 10^3, which gives
    // no multiples, then 100, 200, 300 at 10^2.
    int exp = (int)Math.Ceiling(Math.Log10(greatestMagnitude));

    double mag;
    do
    {
      // Iterate over the orders of magnitude, from the largest down to 10^-6.
      mag = Math.Pow(10, exp);
      long first = (long)Math.Ceiling(interval.T0 / mag);
      long last = (long)Math.Floor(interval.T1 / mag);

      for (long i = first; i <= last; i++)
      {
        // Skip values already produced by a larger order of magnitude.
        if (Math.Abs(i) % 10 != 0)
          yield return (i * mag, mag);
      }

      exp--;
    } while (mag >= 1e-6);
  }
}
