using System;

namespace Grasshopper2.UI.Snap
{
  /// <summary>
  /// Defines a snap for an individual point, with disjoint projection capabilities.
  /// This means that calling <see cref="Project(double, double, bool, out double, out double, out string)"/>
  /// will return <c>false</c> when no point could be found. The <see cref="SnapPoint"/> projects to itself.
  /// </summary>
  public sealed class SnapPoint : ISnapElement
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SnapPoint"/> class.
    /// </summary>
    /// <param name="x">The <see cref="X"/> coordinate of this snapping point.</param>
    /// <param name="y">The <see cref="Y"/> coordinate of this snapping point.</param>
    /// <param name="radius">The maximum snapping radius.</param>
    /// <param name="description">An optional description of the line, like '2013|April|29'.</param>
    public SnapPoint(double x, double y, double radius, string description = default)
    {
      // The radius is stored unchanged; a negative radius makes every limited projection fail,
      // because no distance is below it.
      X = x;
      Y = y;
      Radius = radius;
      Description = description;
    }

    /// <summary>
    /// X-coordinate of this snapping point.
    /// </summary>
    public double X { get; }
    /// <summary>
    /// Y-coordinate of this snapping point.
    /// </summary>
    public double Y { get; }
    /// <summary>
    /// Radius around this snapping point.
    /// </summary>
    public double Radius { get; }
    /// <summary>
    /// Description of this snapping point.
    /// </summary>
    public string Description { get; }

    /// <inheritdoc/>
    public SnapProjection Projection => SnapProjection.XY;

    /// <inheritdoc/>
    public bool Disjoint => false;

    /// <inheritdoc/>
    public double DistanceTo(double x, double y)
    {
      x -= X;
      y -= Y;
      return Math.Sqrt(x * x + y * y);
    }
    /// <inheritdoc/>
    public bool Project(double x, double y, bool limitToRadius, out double xʹ, out double yʹ, out string description)
    {
      // The description is returned even on failure, so callers must check the result before using
      // it.
      description = Description;

      // Without the radius limit the point always snaps to itself, however far away the cursor is.
      if (limitToRadius && DistanceTo(x, y) > Radius)
      {
        // On failure the input is echoed back, so the outputs are never left undefined.
        xʹ = x;
        yʹ = y;

        return false;
      }

      xʹ = X;
      yʹ = Y;

      return true;
    }
  }
}
