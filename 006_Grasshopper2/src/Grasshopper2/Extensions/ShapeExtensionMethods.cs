using System;
using Rhino.DocObjects;
using Rhino.Geometry;
using BCLMath = System.Math;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Compute surface areas & volumes of some common shapes.
  /// </summary>
  public static class ShapeExtensionMethods
  {
    /// <summary>Surface area of a sphere.</summary>
    /// <param name="sphere">Sphere to compute area from.</param>
    public static double Area(this Sphere sphere)
    {
      double radSq = sphere.Radius * sphere.Radius;
      return 4.0 * BCLMath.PI * radSq;
    }

    /// <summary>Surface area of a cone.</summary>
    /// <param name="cone">Input cone to compute area from.</param>
    /// <param name="includeCap">If true, the area of the cap is incorporated in the computation.</param>
    public static double Area(this Cone cone, bool includeCap)
    {
      var radSq = cone.Radius * cone.Radius;
      var heightSq = cone.Height * cone.Height;
      // Despite its name, this holds the slant length √(r² + h²). For r = 3 and h = 4 it is 5, so
      // the side area is 15π.
      var lenSq = BCLMath.Sqrt(radSq + heightSq);

      double area = BCLMath.PI * cone.Radius * lenSq;
      if (includeCap) 
        area += BCLMath.PI * radSq;

      return area;
    }

    /// <summary>Surface area of a cylinder.</summary>
    /// <param name="cylinder">Input cylinder to compute area from.</param>
    /// <param name="includeCaps">
    /// If true, the area of both caps at the ends of the cylinder are incorporated in the 
    /// computation, otherwise it's only the area of the tubular part of the cylinder.
    /// </param>
    public static double Area(this Cylinder cylinder, bool includeCaps)
    {
      if (cylinder.Radius.Equals(0.0)) 
        return 0.0;

      // With a radius that is not zero, a zero total height yields infinity, not the value the
      // formula would give.
      if (cylinder.TotalHeight.Equals(0.0)) 
        return double.PositiveInfinity;

      var retVal = 2.0 * BCLMath.PI * cylinder.Radius * cylinder.TotalHeight;
      if (includeCaps)
        retVal += 2.0 * BCLMath.PI * cylinder.Radius * cylinder.Radius;

      return retVal;
    }

    /// <summary>Surface area of a torus.</summary>
    /// <param name="torus">Input torus to compute area from.</param>
    public static double Area(this Torus torus)
    {
      var minRadius = BCLMath.Min(torus.MajorRadius, torus.MinorRadius);
      var maxRadius = BCLMath.Max(torus.MajorRadius, torus.MinorRadius);

      if (minRadius.Equals(0.0)) 
        return 0.0;

      // This is Pappus's theorem: the circumference swept by the tube centre times the tube
      // circumference, or 4π²·R·r. The larger radius is always used as R.
      var torusSection = 2.0 * BCLMath.PI * maxRadius;
      var gutterSection = 2.0 * BCLMath.PI * minRadius;

      return torusSection * gutterSection;
    }

    /// <summary>Volume of a sphere.</summary>
    /// <param name="sphere">Sphere to compute volume from.</param>
    public static double Volume(this Sphere sphere)
    {
      var radCu = sphere.Radius * sphere.Radius * sphere.Radius;
      return 4.0 / 3.0 * BCLMath.PI * radCu;
    }

    /// <summary>Volume of a cone.</summary>
    /// <param name="cone">Cone to compute volume from.</param>
    public static double Volume(this Cone cone)
    {
      var radSq = cone.Radius * cone.Radius;
      var third = cone.Height / 3.0;

      return BCLMath.PI * radSq * third;
    }

    /// <summary>Volume of a cylinder.</summary>
    /// <param name="cylinder">Cylinder to compute volume from.</param>
    public static double Volume(this Cylinder cylinder)
    {
      if (cylinder.Radius.Equals(0.0)) 
        return 0.0;

      if (cylinder.TotalHeight.Equals(0.0)) 
        return double.PositiveInfinity;
      
      return BCLMath.PI * cylinder.Radius * cylinder.Radius * cylinder.TotalHeight;
    }

    /// <summary>Volume of a torus.</summary>
    /// <param name="torus">Torus to compute volume from.</param>
    public static double Volume(this Torus torus)
    {
      var minRadius = BCLMath.Min(torus.MajorRadius, torus.MinorRadius);
      var maxRadius = BCLMath.Max(torus.MajorRadius, torus.MinorRadius);
      
      if (minRadius.Equals(0.0))
        return 0.0;
      
      // This is the tube's cross-section area, πr². Multiplied by the path length 2πR it gives the
      // volume 2π²·R·r².
      var minRadiusSquared = BCLMath.PI * minRadius * minRadius;
      var gutterLength = 2.0 * BCLMath.PI * maxRadius;

      return minRadiusSquared * gutterLength;
    }
  }
}
