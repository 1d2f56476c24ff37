/*
 * Computes surface areas and volumes of RhinoCommon sphere, cone, cylinder and torus primitives
 * from their radii and heights using closed-form formulas.
 */
using System;
using Rhino.Geometry;

namespace Grasshopper.Extensions
{
  public static class ShapeExtensionMethods
  {
    public static double Area(this Sphere sphere)
    {
      double r2 = (sphere.Radius * sphere.Radius);
      return 4.0 * Math.PI * r2;
    }
    public static double Area(this Cone cone, bool includeCap)
    {
      double r2 = cone.Radius * cone.Radius;
      double h2 = cone.Height * cone.Height;
      // sr is the slant height, so radius 3 and height 4 give sr 5, a side area of 15π and, with
      // the cap, 24π.
      double sr = Math.Sqrt(r2 + h2);
      double area = Math.PI * cone.Radius * sr;
      if (includeCap) area += Math.PI * r2;
      return area;
    }
    public static double Area(this Cylinder cylinder, bool includeCaps)
    {
      // Degenerate
      if (cylinder.Radius.Equals(0.0)) return 0.0;
      // A zero radius yields zero first; after that, a zero total height is treated as unbounded
      // and yields infinity.
      if (cylinder.TotalHeight.Equals(0.0)) return Double.PositiveInfinity;

      double area = 2.0 * Math.PI * cylinder.Radius * cylinder.TotalHeight;
      if (includeCaps) area += 2.0 * Math.PI * cylinder.Radius * cylinder.Radius;
      return area;
    }
    public static double Area(this Torus torus)
    {
      // The smaller radius is always used as the tube radius, so major 5 and minor 1 give 10π · 2π
      // = 20π² here and 10π² in Volume.
      double r1 = Math.Min(torus.MajorRadius, torus.MinorRadius);
      double r2 = Math.Max(torus.MajorRadius, torus.MinorRadius);

      if (r1.Equals(0.0))
        return 0.0;

      double l2 = 2.0 * Math.PI * r2;
      double l1 = 2.0 * Math.PI * r1;

      return (l2 * l1);
    }

    public static double Volume(this Sphere sphere)
    {
      double r3 = (sphere.Radius * sphere.Radius * sphere.Radius);
      return (4.0/3.0) * Math.PI * r3;
    }
    public static double Volume(this Cone cone)
    {
      double r2 = cone.Radius * cone.Radius;
      // One third of the base area times the height, so radius 3 and height 4 give 12π.
      double h3 = cone.Height / 3.0;
      return Math.PI * r2 * h3;
    }
    public static double Volume(this Cylinder cylinder)
    {
      if (cylinder.Radius.Equals(0.0)) return 0.0;
      if (cylinder.TotalHeight.Equals(0.0)) return Double.PositiveInfinity;
      return Math.PI * cylinder.Radius * cylinder.Radius * cylinder.TotalHeight;
    }
    public static double Volume(this Torus torus)
    {
      double r1 = Math.Min(torus.MajorRadius, torus.MinorRadius);
      double r2 = Math.Max(torus.MajorRadius, torus.MinorRadius);

      if (r1.Equals(0.0))
        return 0.0;

      double r1sq = Math.PI * r1 * r1;
      double l2 = 2.0 * Math.PI * r2;

      return (r1sq * l2);
    }
  }
}
