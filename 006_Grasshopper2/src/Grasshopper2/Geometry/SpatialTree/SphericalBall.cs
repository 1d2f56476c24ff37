/*
 * Describes a sphere by a centre and a non-negative radius, and caches the squared radius as Norm
 * so that containment tests compare squared distances. Construction ends in one of three states,
 * unset, infinite or finite, and the size and distance members are derived from Radius and Norm.
 */
using System;
using Rhino.Geometry;

namespace Grasshopper2.Geometry.SpatialTree
{
  public struct SphericalBall
  {
    private const double AreaFactor = 12.566370614359172; // 4 * Pi
    private const double VolumeFactor = 4.1887902047863905; // 4/3 * Pi

    public SphericalBall(Locus centre, double radius)
    {
      // Unset is tested first, so an unset centre with an infinite radius still gives an unset
      // ball.
      if (centre.IsUnset || double.IsNaN(radius))
      {
        Centre = Locus.Unset;
        Radius = double.NaN;
        Norm = double.NaN;
        return;
      }

      if (centre.IsInfinite || double.IsInfinity(radius))
      {
        Centre = Locus.Infinite;
        Radius = double.PositiveInfinity;
        Norm = double.PositiveInfinity;
        return;
      }

      // These assignments run only for a finite centre and radius, since the infinite branch
      // returns early.
      Centre = centre;
      // A negative radius becomes its magnitude, so -2 gives Radius 2 and Norm 4.
      Radius = Math.Abs(radius);
      Norm = Maths.DistanceToQuadrance(Math.Abs(radius));
    }

    public SphericalBall(Sphere sphere) : this(new Locus(sphere.Center), sphere.Radius)
    {
    }

    public Locus Centre { get; }
    public double Radius { get; }
    public double Norm { get; }

    public double Diameter => Radius * 2.0;
    public double Circumference => Radius * 2.0 * Math.PI;
    public double Area => Radius * Radius * AreaFactor;
    public double Volume => Radius * Radius * Radius * VolumeFactor;

    public bool IsEmpty => Radius <= 1e-64;
    public bool IsUnset => double.IsNaN(Radius);
    public bool IsInfinite => double.IsInfinity(Radius);

    public override string ToString()
    {
      if (IsUnset) return "(unset)";
      if (IsInfinite) return "(infinite)";
      return $"{Centre} : {Radius:0.000}";
    }

    public Locus ClosestPoint(Locus point)
    {
      var inside = point - Centre;
      // A point inside or on the surface is returned unchanged; any other point is moved along the
      // centre-to-point direction onto the surface.
      if (inside.Norm <= this.Norm) return point;
      inside = inside.Normalise() * Radius;
      return Centre + inside;
    }

    public Locus FurthestPoint(Locus point)
    {
      var inside = point - Centre;
      inside = inside.Normalise();
      // A point at the centre has no direction, so the top pole along +Z is returned.
      if (inside.IsZero) return new Locus(Centre.X, Centre.Y, Centre.Z + Radius);
      // Scaling by the negated radius places the result on the side facing away from the point.
      inside = inside.Normalise() * -Radius;
      return Centre + inside;
    }

    public double QuadranceToNearestPoint(Locus point)
    {
      // Inside points report zero; otherwise, for radius 1 and a point 3 from the centre, the gap
      // of 2 gives a quadrance of 4.
      if ((point - Centre).Norm <= Norm) return 0.0;
      return Maths.DistanceToQuadrance(DistanceToNearestPoint(point));
    }

    public double QuadranceToFurthestPoint(Locus point) => Maths.DistanceToQuadrance(DistanceToFurthestPoint(point));

    public double DistanceToNearestPoint(Locus point) => Math.Max(0.0, point.DistanceTo(Centre) - Radius);

    public double DistanceToFurthestPoint(Locus point) => point.DistanceTo(Centre) + Radius;

    public void QuadranceToPoint(Locus point, out double min, out double max)
    {
      min = QuadranceToNearestPoint(point);
      max = QuadranceToFurthestPoint(point);
    }

    public bool IsInside(Locus point) => Centre.QuadranceTo(point) <= Norm;
  }
}
