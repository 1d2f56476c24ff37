using System;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;

namespace Grasshopper2.UI.Snap
{
  /// <summary>
  /// Defines an snap for one or more equi-distant snapping lines,
  /// that like field of vision cones, are contained within a radius.
  /// </summary>
  public sealed class SnapLineBundle : ISnapElement
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SnapLineBundle"/> class.
    /// </summary>
    /// <param name="line">The initial snapping line.</param>
    /// <param name="infinite">
    /// If <c>true</c>, the initial and all additional snapping lines
    /// will extend infinitely.
    /// </param>
    /// <param name="spacing"></param>
    /// <param name="radius">Maximum distance from the <paramref name="line"/>.</param>
    /// <exception cref="ArgumentException"></exception>
    public SnapLineBundle(LinearSegment line, bool infinite, double spacing, double radius)
    {
      // Flattening first means every validation and projection below works in the XY plane only,
      // so any Z offset on the input line is ignored.
      line = line.To2D();

      if (line.Point.IsInfinite || line.Point.IsUnset)
        throw new ArgumentException("Line must have a valid, finite starting point.");

      if (line.Span.IsInfinite || line.Span.IsUnset)
        throw new ArgumentException("Line must have a valid, finite span vector.");

      if (line.Span.IsZero)
        throw new ArgumentException("Line must have a non-zero span vector.");

      // Only zero and NaN are rejected; a negative or infinite spacing is stored as given.
      if (spacing.Equals(0) || double.IsNaN(spacing))
        throw new ArgumentException("Spacing must be a valid, non-zero number.");

      Line = line;
      Spacing = spacing;
      Infinite = infinite;
      // The sign of the radius is dropped here, but the checks below still read the raw argument,
      // and only an exact zero takes the unlimited path.
      Radius = Math.Abs(radius);

      // Default project mode.
      Projection = SnapProjection.XY;

      // An infinite bundle with zero radius gets no projection mode at all, and the constructor
      // stops before the axis shortcuts are considered.
      if (radius.Equals(0) && infinite)
      {
        Projection = SnapProjection.None;
        return;
      }

      if (infinite)
      {
        // Simpler projection modes.
        if (line.Span.X.Equals(0))
        {
          Projection = SnapProjection.X;

          return;
        }

        // A span with zero Y is horizontal, so distance depends on Y alone.
        if (line.Span.Y.Equals(0))
        {
          Projection = SnapProjection.Y;

          return;
        }
      }
    }

    /// <summary>
    /// The initial snapping line.
    /// </summary>
    public LinearSegment Line { get; }
    /// <summary>
    /// Distance between all snapping lines.
    /// </summary>
    public double Spacing { get; }
    /// <summary>
    /// <c>true</c> if all snapping lines extend infinitely, <c>false</c> if
    /// snapping lines are not infinite.
    /// </summary>
    public bool Infinite { get; }
    /// <summary>
    /// The maximum distance from any snapping line.
    /// </summary>
    public double Radius { get; }

    /// <summary>
    /// Describes how the projection works and can
    /// be used to simplify some computations and improve
    /// speed. Default is <see cref="SnapProjection.XY"/>.
    /// </summary>
    public SnapProjection Projection { get; }

    /// <summary>
    /// Always <c>true</c>.
    /// </summary>
    public bool Disjoint => true;

    /// <summary>
    /// Not implemented for <see cref="SnapLineBundle"/>.
    /// </summary>
    /// <returns></returns>
    public bool Project(double x, double y, bool limitToRadius, out double xPrime, out double yPrime, out string description)
    {
      // This overload always reports failure with a null description, so SnapSpace.Snap, which
      // calls it, never picks a bundle.
      xPrime = 0;
      yPrime = 0;
      description = null;

      return false;
    }
    /// <summary>
    /// Distance from this snapping line bundle and the given location.
    /// </summary>
    /// <returns></returns>
    public double DistanceTo(double x, double y)
    {
      // The axis shortcuts are only valid for infinite lines; a finite segment must measure to its
      // end points, so it always uses the general distance.
      if (Infinite)
      {
        if (Projection == SnapProjection.X)
          return Math.Abs(x - Line.Point.X);
        else if (Projection == SnapProjection.Y)
          return Math.Abs(y - Line.Point.Y);
        else
          return Line.DistanceTo(new Locus(x, y, 0));
      }

      return Line.DistanceTo(new Locus(x, y, 0));
    }

    /// <summary>
    /// Project the given coordinates to the nearest element on this snapping line bundle.
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="limitToRadius"></param>
    /// <param name="xPrime"></param>
    /// <param name="yPrime"></param>
    /// <returns></returns>
    public bool Project(double x, double y, bool limitToRadius, out double xPrime, out double yPrime)
    {
      // The outputs start at the input so a failed projection leaves the caller's location
      // unchanged.
      xPrime = x;
      yPrime = y;

      var locus = new Locus(x, y, 0);

      // Offset to the nearest bundle line, measured perpendicular to the initial line.
      var length = Math.Sqrt(Line.Span.X * Line.Span.X + Line.Span.Y * Line.Span.Y);
      var nx = -Line.Span.Y / length;
      var ny = Line.Span.X / length;
      var steps = Math.Round(((x - Line.Point.X) * nx + (y - Line.Point.Y) * ny) / Spacing);
      var offset = steps.Equals(0) ? 0 : steps * Spacing;

      var t = Line.ClosestParameter(new Locus(x - offset * nx, y - offset * ny, 0));


      // A finite line is clamped to its own segment, so points beyond either end project onto the
      // nearest end point; an infinite line keeps any parameter.
      if (!Infinite)
        t = t.Clip(0, 1);

      var onLine = Line.Evaluate(t);
      var projection = new Locus(onLine.X + offset * nx, onLine.Y + offset * ny, 0);

      // If we are told to limit the projection to the radius
      // and the projection is outside the radius, we report
      // that no projection could be made.
      if (limitToRadius)
      {
        // The distance is measured to the clamped point, so a point past a segment end is judged
        // by its distance to that end.
        var dist = locus.DistanceTo(projection);
        if (dist > Radius)
          return false;
      }

      xPrime = projection.X;
      yPrime = projection.Y;

      return true;
    }
  }
}
