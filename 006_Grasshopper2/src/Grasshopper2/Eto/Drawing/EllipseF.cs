using Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using System.Runtime.InteropServices;

namespace Grasshopper2.Eto.Drawing
{
  /// <summary>
  /// Represents a single-precision floating point ellipse.
  /// </summary>
  [Serializable]
  [StructLayout(LayoutKind.Sequential)]
  public struct EllipseF : IComparable<EllipseF>, IEquatable<EllipseF>
  {
    /// <summary>
    /// This is the control point distance, as a fraction of the radius, for a four segment cubic
    /// approximation of a quarter ellipse.
    /// </summary>
    internal const float BezierFactor = 0.5522f;

    /// <summary>
    /// Creates a new instance of an EllipseF struct.
    /// </summary>
    public EllipseF(PointF centre, float radiusX, float radiusY) : this(centre, radiusX, radiusY, 0f) { }
    /// <summary>
    /// Constructor.
    /// </summary>
    public EllipseF(PointF centre, float radiusX, float radiusY, float angle)
    {
      Centre = centre;
      RadiusX = radiusX;
      RadiusY = radiusY;
      Angle = angle;
    }

    /// <summary>
    /// Gets an empty ellipse.
    /// </summary>
    public static EllipseF Empty => new EllipseF(PointF.Empty, 0f, 0f);
    /// <summary>
    /// Gets a new unset ellipse.
    /// </summary>
    public static EllipseF Unset => new EllipseF(new PointF(float.NaN, float.NaN), float.NaN, float.NaN, float.NaN);
    /// <summary>
    /// Centre location.
    /// </summary>
    public PointF Centre { get; set; }
    /// <summary>
    /// Rotation angle in degrees.
    /// </summary>
    public float Angle { get; set; }
    /// <summary>
    /// Gets or sets the X Radius.
    /// </summary>
    public float RadiusX { get; set; }
    /// <summary>
    /// Gets or sets the Y Radius.
    /// </summary>
    public float RadiusY { get; set; }

    /// <summary>
    /// Gets an EllipseImplicitEquation representation of the Ellipse.
    /// </summary>
    public EllipseImplicitEquation ImplicitEquation
    {
      get
      {
        if (Angle.Equals(0f))
          return new EllipseImplicitEquation(Centre.X, Centre.Y, RadiusX, RadiusY);

        // Degrees become radians, since the equation constructors expect radians; 90 degrees gives
        // about 1.5708.
        return new EllipseImplicitEquation(Centre.X, Centre.Y, 0.017453292f * Angle, RadiusX, RadiusY);
      }
    }
    /// <summary>
    /// Gets an EllipseParametricEquation representation of the Ellipse.
    /// </summary>
    public EllipseParametricEquation ParametericEquation
    {
      get
      {
        if (Angle.Equals(0f))
          return new EllipseParametricEquation(Centre.X, Centre.Y, RadiusX, RadiusY);

        return new EllipseParametricEquation(Centre.X, Centre.Y, 0.017453292f * Angle, RadiusX, RadiusY);
      }
    }
    /// <summary>
    /// Gets whether the ellipse is empty or not.
    /// </summary>
    public bool IsEmpty
    {
      get
      {
        // An ellipse counts as empty if either radius is exactly zero, so a flat ellipse is empty
        // too.
        if (!RadiusX.Equals(0f)) return RadiusY.Equals(0f);
        return true;
      }
    }
    /// <summary>
    /// Gets whether the ellipse is unset or not.
    /// </summary>
    public bool IsUnset
    {
      get
      {
        // Any NaN radius or centre coordinate makes the ellipse unset; a NaN angle alone does not.
        if (float.IsNaN(RadiusX) || float.IsNaN(RadiusY)) return true;
        if (float.IsNaN(Centre.X) || float.IsNaN(Centre.Y)) return true;
        return false;
      }
    }

    /// <summary>
    /// Gets the Bezier vertex at +X axis.
    /// </summary>
    public PointF QuadXPositive
    {
      get
      {
        SizeF diff = new SizeF((float)Math.Cos(0.017453292519943295 * Angle),
          (float)Math.Sin(0.017453292519943295 * Angle));
        return Centre + diff * RadiusX;
      }
    }
    /// <summary>
    /// Gets the Bezier vertex at -X axis.
    /// </summary>
    public PointF QuadXNegative
    {
      get
      {
        SizeF diff = new SizeF((float)Math.Cos(0.017453292519943295 * Angle),
          (float)Math.Sin(0.017453292519943295 * Angle));
        return Centre - diff * RadiusX;
      }
    }
    /// <summary>
    /// Gets the Bezier vertex at +Y axis.
    /// </summary>
    public PointF QuadYPositive
    {
      get
      {
        // The Y axis vertex lies 90 degrees past the rotation angle; with Angle 0 and RadiusY 2 it
        // sits at Centre plus (0, 2).
        SizeF diff = new SizeF((float)Math.Cos(0.017453292519943295 * (Angle + 90f)), (float)Math.Sin(0.017453292519943295 * (Angle + 90f)));
        return Centre + diff * RadiusY;
      }
    }
    /// <summary>
    /// Gets the Bezier vertex at -Y axis.
    /// </summary>
    public PointF QuadYNegative
    {
      get
      {
        SizeF diff = new SizeF((float)Math.Cos(0.017453292519943295 * (Angle + 90f)), (float)Math.Sin(0.017453292519943295 * (Angle + 90f)));
        return Centre - diff * RadiusY;
      }
    }


    /// <inheritdoc />
    public override string ToString()
      => $"{Centre} ({RadiusX:0.0##}, {RadiusY:0.##}) + {Angle:0.##}°";

    /// <summary>
    /// Gets the four cubic Bézier segments approximating this ellipse.
    /// </summary>
    public PointF[][] BezierPoints()
    {
      PointF[][] beziers = new PointF[4][];
      PointF vecCtrl1 = new PointF(RadiusX * BezierFactor, 0f);
      PointF vecCtrl2 = new PointF(0f, RadiusY * BezierFactor);
      // The results of Rotate are discarded, so these tangent vectors stay axis aligned and take
      // no part in the rotation.
      vecCtrl1.Rotate(Angle);
      vecCtrl2.Rotate(Angle);
      PointF[] vertices = new PointF[] { QuadXPositive, QuadYPositive, QuadXNegative, QuadYNegative };
      // Each segment runs between neighbouring axis vertices in the order +X, +Y, -X, -Y, with
      // tangent handles on the matching axes.
      beziers[0] = new PointF[] { vertices[0], vertices[0] + vecCtrl2, vertices[1] + vecCtrl1, vertices[1] };
      beziers[1] = new PointF[] { vertices[1], vertices[1] - vecCtrl1, vertices[2] + vecCtrl2, vertices[2] };
      beziers[2] = new PointF[] { vertices[2], vertices[2] - vecCtrl2, vertices[3] - vecCtrl1, vertices[3] };
      beziers[3] = new PointF[] { vertices[3], vertices[3] + vecCtrl1, vertices[0] - vecCtrl2, vertices[0] };
      return beziers;
    }
    /// <summary>
    /// Gets a Bézier path representation for this ellipse.
    /// </summary>
    /// <returns>A GraphicsPath value.</returns>
    public GraphicsPath ToPath()
    {
      GraphicsPath path = new GraphicsPath();
      if (Angle.Equals(0f))
      {
        // With no rotation, Eto's native ellipse is used instead of Bézier segments.
        path.AddEllipse(RectangleF.FromCenter(Centre, new SizeF(2 * RadiusX, 2 * RadiusY)));
      }
      else
      {
        var bez = BezierPoints();
        foreach (var n in bez)
          path.AddBezier(n[0], n[1], n[2], n[3]);
        path.CloseFigure();
      }
      return path;
    }
    /// <summary>
    /// Gets a line path representation for a segment of this ellipse.
    /// </summary>
    /// <param name="angle">Angle in degrees to start.</param>
    /// <param name="sweep">Angle in degrees to sweep.</param>
    /// <returns>A GraphicsPath value.</returns>
    public GraphicsPath ToPath(float angle, float sweep)
    {
      // A sweep of a full turn or more in either direction draws the closed ellipse instead.
      if (sweep <= -360f || sweep >= 360f) return ToPath();

      GraphicsPath path = new GraphicsPath();
      EllipseParametricEquation param = ParametericEquation;

      // About one point per 2 degrees of sweep, clipped to 5 to 180 points; sweep 90 gives 45. A
      // negative sweep uses its magnitude.
      int count = (int)(Math.Abs(sweep) / 2f).Clip(5f, 180f);
      PointF[] points = new PointF[count];

      for (int i = 0; i < count; i++)
      {
        // i / (count - 1) reaches 1 on the last point, so it sits on angle + sweep.
        float interval = (float)i / (count - 1);
        float angleInDegrees = angle + interval * sweep;
        points[i] = param.Evaluate(0.017453292f * angleInDegrees);
      }
      path.AddLines(points);

      return path;
    }

    /// <summary>
    /// Compares this ellipse to another by centre, radii and angle.
    /// </summary>
    /// <param name="other">Ellipse to compare to.</param>
    public int CompareTo(EllipseF other)
    {
      int result;
      // Fields are compared in a fixed order: centre X, centre Y, radii, then angle.
      if (0 != (result = Centre.X.CompareTo(other.Centre.X))) return result;
      if (0 != (result = Centre.Y.CompareTo(other.Centre.Y))) return result;
      if (0 != (result = RadiusX.CompareTo(other.RadiusX))) return result;
      if (0 != (result = RadiusY.CompareTo(other.RadiusY))) return result;
      if (0 != (result = Angle.CompareTo(other.Angle))) return result;
      return 0;
    }
    /// <summary>
    /// Tests whether this ellipse has the same parameters and location as an other.
    /// </summary>
    public bool Equals(EllipseF other)
    {
      if (!Centre.Equals(other.Centre)) return false;
      if (!Angle.Equals(other.Angle)) return false;
      if (!RadiusX.Equals(other.RadiusX)) return false;
      if (!RadiusY.Equals(other.RadiusY)) return false;
      return true;
    }
  }
}
