using System;
using MathNet.Numerics.Interpolation;
using Rhino.Geometry;

namespace Grasshopper2.Types.Functions.Standard;

/// <summary>
/// Represents a node in a spline with prescribed tangents.
/// </summary>
public sealed class SplineHandle : IEquatable<SplineHandle>, IComparable<SplineHandle>
{
  /// <summary>
  /// We don't allow Tangent0.X or Tangent1.X to be exactly zero.
  /// </summary>
  private const double DerivativeLimit = 1e-32;

  /// <summary>
  /// Constructs a new handle with the specified settings.
  /// </summary>
  private SplineHandle(HandleType type, Point2d point, Vector2d tangent0, Vector2d tangent1)
  {
    this.Type = type;
    this.Point = point;
    this.Tangent0 = tangent0;
    this.Tangent1 = tangent1;

    switch (type)
    {
      case HandleType.Natural:
        // These zeros are placeholders. Natural slopes come from the whole spline solve, and
        // Planar slopes are zero by definition.
        this.Derivative0 = 0.0;
        this.Derivative1 = 0.0;
        break;

      case HandleType.Planar:
        this.Derivative0 = 0.0;
        this.Derivative1 = 0.0;
        break;

      case HandleType.Smooth:
        Vector2d v0 = new Vector2d(Math.Max(tangent0.X, DerivativeLimit), tangent0.Y);
        Vector2d v1 = new Vector2d(Math.Max(tangent1.X, DerivativeLimit), tangent1.Y);
        // Each vector is normalised before summing, so the two tangents weigh equally regardless
        // of length. For example, (1,1) and (2,0) become (0.707,0.707) and (1,0), which gives a
        // slope of 0.707/1.707 ≈ 0.414.
        double u0 = 1.0 / Math.Sqrt(v0.X * v0.X + v0.Y * v0.Y);
        double u1 = 1.0 / Math.Sqrt(v1.X * v1.X + v1.Y * v1.Y);
        v0 *= u0;
        v1 *= u1;
        Vector2d avg = v0 + v1;
        this.Derivative0 = avg.Y / avg.X;
        this.Derivative1 = this.Derivative0;
        break;

      case HandleType.Sharp:
        Vector2d w0 = new Vector2d(Math.Max(tangent0.X, DerivativeLimit), tangent0.Y);
        Vector2d w1 = new Vector2d(Math.Max(tangent1.X, DerivativeLimit), tangent1.Y);
        this.Derivative0 = w0.Y / w0.X;
        this.Derivative1 = w1.Y / w1.X;
        break;

      default:
        throw new ArgumentOutOfRangeException(nameof(type), type, null);
    }
  }

  /// <summary>
  /// Creates a <see cref="SplineHandle"/> instance which represents a natural
  /// cubic interpolant. Note that natural cubic splines must be constructed in full,
  /// as one node's derivative depends heavily on its neighbours.
  /// </summary>
  public static SplineHandle CreateNatural(Point2d point)
  {
    return new SplineHandle(HandleType.Natural, point, new Vector2d(-1.0, 0.0), new Vector2d(+1.0, 0.0));
  }

  /// <summary>
  /// Creates a <see cref="SplineHandle"/> instance which represents a
  /// 'planar' cubic interpolant, that is, one which obeys Neuman type boundary conditions
  /// at either side, namely y'=0.
  /// </summary>
  public static SplineHandle CreatePlanar(Point2d point)
  {
    return new SplineHandle(HandleType.Planar, point, new Vector2d(-1.0, 0.0), new Vector2d(+1.0, 0.0));
  }

  /// <summary>
  /// Creates a <see cref="SplineHandle"/> instance which represents a 'smooth'
  /// cubic interpolant, that is, one which is <b>not</b> a 'natural' cubic spline,
  /// yet demands an approximation of the first derivative at the given node.
  /// </summary>
  /// <remarks>
  /// Note that the type of interpolation described here is similar to the Catmull-Rom
  /// parameterisation, but adapted to be first-derivative (manifold) continous.
  /// </remarks>
  public static SplineHandle CreateSmooth(Point2d point, Vector2d tangent)
  {
    return new SplineHandle(HandleType.Smooth, point, tangent, tangent);
  }

  /// <summary>
  /// Creates a <see cref="SplineHandle"/> instance which represents a 'sharp'
  /// node, with independent incoming and outgoing tangents.
  /// </summary>
  public static SplineHandle CreateCusp(Point2d point, Vector2d incoming, Vector2d outgoing)
  {
    return new SplineHandle(HandleType.Sharp, point, incoming, outgoing);
  }

  /// <summary>
  /// The simple 'type' classification of a spline handle. For example:
  /// 
  /// <list type="bullet">
  /// <item>A <see cref="HandleType.Natural"/> handle is classified such that it will be
  /// assigned a y-derivative according to the shape of the rest of the spline.
  /// </item>
  /// <item>
  /// A <see cref="HandleType.Planar"/> handle is classified such that it has y'=0
  /// on either side of it, i.e. a natural cubic where the neighbouring points are
  /// horizontally-adjacent.
  /// </item>
  /// </list>
  /// </summary>
  public HandleType Type { get; }

  /// <summary>
  /// The position of the handle in the XY-plane.
  /// </summary>
  public Point2d Point { get; }

  /// <summary>
  /// The incoming tangent of this handle, relative to the handle position.
  /// </summary>
  public Vector2d Tangent0 { get; }

  /// <summary>
  /// The outgoing tangent of this handle, relative to the handle position.
  /// </summary>
  public Vector2d Tangent1 { get; }

  /// <summary>
  /// The slope of the cubic below this handle.
  /// </summary>
  public double Derivative0 { get; }

  /// <summary>
  /// The slope of the cubic above this handle.
  /// </summary>
  public double Derivative1 { get; }

  public bool Equals(SplineHandle? other)
  {
    // Handles count as equal when their x positions coincide, which means two nodes sharing an x
    // are treated as duplicates. Y and the tangents are ignored.
    return Math.Abs(Point.X - other!.Point.X) < DerivativeLimit;
  }

  public int CompareTo(SplineHandle? other) => Point.X.CompareTo(other!.Point.X);

  /// <summary>
  /// Gets a linear interpolant through this point with slope <see cref="Derivative0"/>.
  /// </summary>
  public IInterpolation Linear0
  {
    get
    {
      // Two points one unit apart in x define the tangent line. For example, a point (2,3) with
      // slope 0.5 gives the pair (2,3) and (3,3.5).
      var x = new[] { Point.X, Point.X + 1.0 };
      var y = new[] { Point.Y, Point.Y + Derivative0 };
      return LinearSpline.InterpolateSorted(x, y);
    }
  }

  /// <summary>
  /// Gets a linear interpolant through this point with slope <see cref="Derivative1"/>.
  /// </summary>
  public IInterpolation Linear1
  {
    get
    {
      var x = new[] { Point.X, Point.X + 1.0 };
      var y = new[] { Point.Y, Point.Y + Derivative1 };
      return LinearSpline.InterpolateSorted(x, y);
    }
  }
}
