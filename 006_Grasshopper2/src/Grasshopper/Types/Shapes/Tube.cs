using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using Rhino.Collections;
using Rhino.Geometry;
using GrasshopperIO;

namespace Grasshopper.Types.Shapes
{
  /// <summary>
  /// Custom tube represented as a cylinder with custom start and end radii.
  /// The cylinder/tube can be tapered, capped, solid, etc.
  /// </summary>
  [IoId("00000000-941c-408f-ab18-f79a802293da")]
  public readonly struct Tube : IEquatable<Tube>, IComparable<Tube>
  {
    /// <summary>
    /// Initializes a new tube.
    /// </summary>
    /// <param name="plane">
    /// Plane that defines the XY-plane of the tube.
    /// </param>
    /// <param name="height">
    /// Tube height from origin to tip.
    /// </param>
    /// <param name="radius1">
    /// Tube radius at the origin.
    /// </param>
    /// <param name="radius2">
    /// Tube radius at the tip.
    /// </param>
    /// <param name="wall">
    /// Tube wall thickness.
    /// </param>
    /// <exception cref="ArgumentException">
    /// Thrown if R1 or R2 were negative.
    /// </exception>
    public Tube(Plane plane,
      double height, double radius1, double radius2,
      double wall = double.PositiveInfinity)
    {
      // Negative radii are rejected before any wall adjustment, so the checks see the caller's own
      // values.
      if (radius1 < 0) throw new ArgumentException("First radius may not be negative.");
      if (radius2 < 0) throw new ArgumentException("Second radius may not be negative.");

      // A negative wall grows the thickness outward: both radii are widened by its size, and the
      // given radii become the inner ones. For example, radius1 = 2 and wall = -0.5 give Radius1 =
      // 2.5 and Wall = 0.5, so the inner radius stays 2.
      if (wall < 0)
      {
        wall = Math.Abs(wall);
        radius1 = radius1 + wall;
        radius2 = radius2 + wall;
      }

      // The default wall of positive infinity is larger than any radius, so a tube built without a
      // wall is solid.
      Plane = plane;
      Height = height;
      Radius1 = radius1;
      Radius2 = radius2;
      Wall = wall;
    }

    /// <summary>
    /// XY-plane the cylinder is built around.
    /// The axis is generated in the Z direction.
    /// </summary>
    public Plane Plane { get; }

    /// <summary>
    /// Height of the cylindrical segment.
    /// Height may be negative.
    /// The top cap is farther out along the Z direction
    /// than the bottom cap is.
    /// </summary>
    public double Height { get; }

    /// <summary>
    /// Bottom/outer radius.
    /// </summary>
    public double Radius1 { get; }

    /// <summary>
    /// Top/outer radius.
    /// </summary>
    public double Radius2 { get; }

    /// <summary>
    /// Tube wall thickness. Non-negative.
    /// A cylinder is a closed tube.
    /// A capless cylinder is a capless tube.
    /// An open shell with no wall thickness
    /// is a special case that is not a true tube.
    /// </summary>
    public double Wall { get; }

    /// <summary>    
    /// <see langword="true"/> if this shape has no volume and no caps.
    /// <see langword="false"/> otherwise.
    /// </summary>
    public bool IsShell => Wall.Equals(0.0);

    /// <summary>    
    /// <see langword="true"/> if this shape has caps and no hole.
    /// <see langword="false"/> otherwise.
    /// </summary>
    public bool IsSolid => (Wall > Radius1) && (Wall > Radius2);

    /// <summary>    
    /// <see langword="true"/> if R1 ≠ R2.
    /// <see langword="false"/> otherwise.
    /// </summary>
    public bool IsTapered => !IsCylindrical;

    /// <summary>    
    /// <see langword="true"/> if R1 = 0 ⊻ R2 = 0.
    /// <see langword="false"/> otherwise.
    /// </summary>
    public bool IsConical => Radius1.Equals(0) ^ Radius2.Equals(0);

    /// <summary>    
    /// <see langword="true"/> if R1 = R2.
    /// <see langword="false"/> otherwise.
    /// </summary>
    public bool IsCylindrical => Radius1.Equals(Radius2);

    /// <summary>
    /// Inner/lower radius.
    /// </summary>
    public double Radius1Inner => Math.Max(0, Radius1 - Wall);

    /// <summary>
    /// Inner/upper radius.
    /// </summary>
    public double Radius2Inner => Math.Max(0, Radius2 - Wall);

    /// <summary>
    /// The Euclidean distance between the top and bottom circles,
    /// measured along the outer surface.
    /// </summary>
    public double SlantHeight
    {
      get
      {
        // The slant is the hypotenuse of the radius change and the height. For example, r1 = 3, r2
        // = 0 and h = 4 give 5.
        double dr = Math.Abs(Radius1 - Radius2);
        double dh = Math.Abs(Height);
        return Math.Sqrt(dr * dr + dh * dh);
      }
    }

    /// <summary>
    /// Total surface area of this tube, including the inner surface
    /// and the annular caps where present.
    /// </summary>
    public double Area
    {
      get
      {
        // The lateral outer surface is always counted. A shell has nothing else.
        double outerArea = ConeArea(Height, Radius1, Radius2);
        if (IsShell) return outerArea;

        // The cap areas are annuli between the inner and outer radius. When the tube is solid the
        // inner radii clamp to 0, so each cap is a full disk.
        double innerArea1 = AnnulusArea(Radius1Inner, Radius1);
        double innerArea2 = AnnulusArea(Radius2Inner, Radius2);

        if (IsSolid) return outerArea + innerArea1 + innerArea2;

        // Only a hollow tube has a separate inner lateral surface.
        double innerArea = ConeArea(Interior.Height, Interior.Radius1, Interior.Radius2);
        return innerArea + outerArea + innerArea1 + innerArea2;
      }
    }

    /// <summary>
    /// Volume contained within this cylinder.
    /// </summary>
    public double Volume
    {
      get
      {
        // A shell has a zero wall and encloses no material.
        if (IsShell) return 0.0;

        double outerVolume = ConeVolume(Height, Radius1, Radius2);
        if (IsSolid) return outerVolume;
        // For a hollow tube the material is the outer frustum minus the hole that Interior
        // describes.
        return outerVolume - Interior.Volume;
      }
    }

    /// <summary>
    /// Computes the smallest box that contains the object.
    /// </summary>
    public BoundingBox BoundingBox
    {
      get
      {
        // The frustum is the convex hull of its two outer end circles, so the union of their boxes
        // contains the whole shape.
        Circle c0 = Edge(true, true), c1 = Edge(false, true);
        return BoundingBox.Union(c0.BoundingBox, c1.BoundingBox);
      }
    }

    /// <summary>
    /// Gets one of the two base circles.
    /// </summary>
    /// <param name="lower">
    /// If <see langword="true"/>, the lower side of the prism
    /// relative to the orientation of the plane is used.
    /// If <see langword="false"/>, the upper side is used.
    /// </param>
    /// <param name="outer">
    /// If <see langword="true"/>, the outer circle is generated.
    /// If <see langword="false"/>, the inner circle is generated.
    /// </param>
    /// <returns>
    /// The circle at the base or top of the prism.
    /// </returns>
    public Circle Edge(bool lower, bool outer)
    {
      if (lower)
      {
        if (outer)
          // Outer lower circle
          return new Circle(Plane, Radius1);
        else
          // Inner lower circle
          return new Circle(Plane, Radius1Inner);
      }
      else
      {
        // The upper circle keeps the plane's orientation. Only its origin moves Height along Z,
        // which places it below the base when Height is negative.
        var plane = Plane;
        plane.Origin = Plane.PointAt(0, 0, Height);
        if (outer)
          // Outer upper circle
          return new Circle(plane, Radius2);
        else
          // Inner upper circle
          return new Circle(plane, Radius2Inner);
      }
    }

    /// <summary>    
    /// Gets the interior volume of this cylinder.
    /// </summary>
    public Tube Interior
    {
      get
      {
        // A shell encloses its whole outer frustum, so the interior is the same cone rebuilt with
        // the default infinite wall, which makes it solid.
        if (IsShell)
          return new Tube(Plane, Height, Radius1, Radius2);

        // A solid has no hole. A zero-radius tube stands for an empty interior with zero volume.
        if (IsSolid)
          return new Tube(Plane, Height, 0, 0);

        double R0 = Radius1Inner, R1 = Radius2Inner;

        // Both inner radii are positive.
        if ((R0 > 0) && (R1 > 0))
          return new Tube(Plane, Height, R0, R1);

        // Exactly one inner radius is zero here, so the hole is a cone that ends at the height
        // where the outer radius equals the wall.
        double height = ApexElevation(Height, Wall, Radius1, Radius2);
        
        // The hole is open at the bottom and narrows to the apex.
        if (R0 > 0)
          // Bottom to apex
          return new Tube(Plane, height, Radius1Inner, 0);
        else
        {
          // The hole starts at the apex and widens to the top, so the new tube's base moves up to
          // the apex and its height is what remains.
          var plane = Plane;
          plane.Origin = plane.Origin + plane.ZAxis * height;
          // Apex to top
          return new Tube(plane, Height - height, 0, Radius2Inner);
        }
      }
    }

    /// <summary>
    /// Computes the topmost/lowermost point of the inner cone.
    /// </summary>
    internal Point3d ApexInner
    {
      get
      {
        if ((Radius1 - Wall).Equals(0))
          return Plane.Origin;
        if ((Radius1 - Wall).Equals(0))
          return Plane.PointAt(0, 0, Height);

        // An infinite elevation means the radii are equal and there is no apex. That case reports
        // Point3d.Unset.
        double z = ApexElevation(Height, Wall, Radius1, Radius2);
        if (double.IsInfinity(z))
          return Point3d.Unset;

        return Plane.PointAt(0, 0, z);
      }
    }

    /// <summary>
    /// Computes the topmost/lowermost point of the outer cone.
    /// </summary>
    internal Point3d ApexOuter
    {
      get
      {
        if (Radius1.Equals(0))
          return Plane.Origin;
        if (Radius2.Equals(0))
          return Plane.PointAt(0, 0, Height);

        // With a zero wall this gives the height where the outer side line reaches radius 0.
        double z = ApexElevation(Height, 0, Radius1, Radius2);
        if (double.IsInfinity(z))
          return Point3d.Unset;

        return Plane.PointAt(0, 0, z);
      }
    }

    #region static
    /// <summary>
    /// Returns the elevation where the outer side line has radius equal to wall, which is where the
    /// inner radius reaches 0. For example, height = 10, r1 = 5, r2 = 1 and wall = 2 give slope
    /// -2.5 and elevation 7.5, and the outer radius there is 2. Equal radii never meet, so the
    /// result is positive infinity and callers must test for it.
    /// </summary>
    private static double ApexElevation(double height, double wall, double r1, double r2)
    {
      if (r1.Equals(r2))
      {
        // Line
        return double.PositiveInfinity;
      }
      else
      {
        double slope = height / (r2 - r1);
        double base0 = -slope * r1;
        return slope * wall + base0;
      }
    }

    /// <summary>
    /// This is the lateral area of a frustum with no caps. For example, r1 = r2 = 1 and height = 2
    /// give 4π.
    /// </summary>
    private static double ConeArea(double height, double r1, double r2)
    {
      double deltaRadii = (r2 - r1) * (r2 - r1);
      double deltaHeigh = height * height;
      double lengthOfHistogram = Math.Sqrt(deltaRadii + deltaHeigh);

      //       (A = π * (R1 + R2) * L)(L = SQRT[(R2 - R1)² + H²])
      return Math.PI * (r1 + r2) * lengthOfHistogram;
    }

    /// <summary>
    /// This is the frustum volume. Its sign follows the sign of height.
    /// </summary>
    private static double ConeVolume(double height, double r1, double r2)
    {
      double r1sq = r1 * r1;
      double r2sq = r2 * r2;
      double r1r2 = r1 * r2;

      //  (f = 1/3 pi * H * (R1² + R2² + R1*R2))
      return (1.0 / 3.0) * Math.PI * height * (r1sq + r2sq + r1r2);
    }

    /// <summary>
    /// The absolute value makes the argument order irrelevant, and equal radii give 0.
    /// </summary>
    private static double AnnulusArea(double r1, double r2)
    {
      if (r1.Equals(r2)) return 0.0;

      double bigArea = Math.PI * r1 * r1;
      double wedgeArea = Math.PI * r2 * r2;

      //  (f = PI * R1² - PI * R2²)
      return Math.Abs(bigArea - wedgeArea);
    }
    #endregion static

    #region overrides
    /// <summary>
    /// Formats this object as a <see cref="string"/>.
    /// </summary>
    /// <returns>This object as a <see cref="string"/>.</returns>
    public override string ToString() => ToString(NumberFormat.Honest);

    /// <summary>
    /// Formats this object as a <see cref="string"/>.
    /// </summary>
    /// <returns>This object as a <see cref="string"/>.</returns>
    public string ToString(NumberFormat formatting)
    {
      string shapeDescriptor = string.Empty;
      string radiiDescriptor = string.Empty;
      string heightDescriptor = formatting.Format(Height);

      // Cylindrical is tested first, so a tube with both radii zero is described as a cylinder and
      // not a cone.
      if (IsCylindrical)
      {
        if (IsShell)
          shapeDescriptor = "Thin cylinder";
        else if (IsSolid)
          shapeDescriptor = "Solid cylinder";
        else
          shapeDescriptor = "Tubular cylinder";
        radiiDescriptor = formatting.Format(Radius1);
      }
      else if (IsConical)
      {
        if (IsShell)
          shapeDescriptor = "Thin cone";
        else if (IsSolid)
          shapeDescriptor = "Solid cone";
        else
          shapeDescriptor = "Tubular cone";
        radiiDescriptor = $"{formatting.Format(Radius1)}~{formatting.Format(Radius2)}";
      }
      else
      {
        if (IsShell)
          shapeDescriptor = "Thin trunc";
        else if (IsSolid)
          shapeDescriptor = "Solid trunc";
        else
          shapeDescriptor = "Tubular trunc";
        radiiDescriptor = $"{formatting.Format(Radius1)}~{formatting.Format(Radius2)}";
      }

      return $"{shapeDescriptor} (r:{radiiDescriptor}, h:{heightDescriptor})";
    }
    #endregion overrides

    /// <summary>
    /// Copies this tube structure using another plane.
    /// </summary>
    /// <param name="plane">New plane that defines the XY-plane of the tube.</param>
    public Tube WithPlane(Plane plane)
    {
      return new Tube(plane, Height, Radius1, Radius2, Wall);
    }
    /// <summary>
    /// Copies this tube structure using another height.
    /// </summary>
    /// <param name="height">New tube height from origin to tip.</param>
    public Tube WithHeight(double height)
    {
      // An unchanged height returns this value as is, with no new construction.
      if (Height.Equals(height)) return this;
      return new Tube(Plane, height, Radius1, Radius2, Wall);
    }
    /// <summary>
    /// Copies this tube structure using another height,
    /// while keeping the taper of the tube.
    /// </summary>
    /// <param name="height">New tube height from origin to tip.</param>
    public Tube ModifyHeight(double height)
    {
      if (Height.Equals(height)) return this;

      // When either height is zero no gradient can be formed, so the result is built with Radius1
      // at both ends.
      if (Height.Equals(0) || height.Equals(0)) return new Tube(Plane, height, Radius1, Radius1, Wall);

      // The radius change per unit of height is kept. For example, Radius1 = 4, Radius2 = 2 and
      // Height = 4 give -0.5 per unit.
      double radial_gradient = (Radius2 - Radius1) / Height;
      double new_radius_2 = Radius1 + radial_gradient * height;
      // A negative top radius would be rejected by the constructor. The top is clamped to 0 and
      // the height cut back to the apex. For example, with the gradient above, height 10 would
      // give -1, so the height becomes 8.
      if (new_radius_2 < 0)
      {
        new_radius_2 = 0;
        height = -Radius1 / radial_gradient;
      }

      return new Tube(Plane, height, Radius1, new_radius_2, Wall);
    }
    /// <summary>
    /// Copies this tube structure using other radii.
    /// </summary>
    /// <param name="radius1">New bottom radius.</param>
    /// <param name="radius2">New top radius.</param>
    public Tube WithRadii(double radius1, double radius2)
    {
      if (Radius1.Equals(radius1))
        if (Radius2.Equals(radius2))
          return this;
      return new Tube(Plane, Height, radius1, radius2, Wall);
    }
    /// <summary>
    /// Copies this tube structure using another wall thickness.
    /// </summary>
    /// <param name="thickness">
    /// New wall thickness. This thickness grows
    /// towards the axis of the tube.
    /// </param>
    public Tube WithWall(double thickness)
    {
      // An unchanged wall returns this value as is.
      if (Wall.Equals(thickness))
        return this;

      double r = Radius1, R = Radius2;

      // A negative thickness grows outward, the same rule the constructor applies. The tube is
      // widened so its current radii become the inner ones.
      if (thickness < 0)
      {
        r -= thickness;
        R -= thickness;
        thickness = Math.Abs(thickness);
      }

      return new Tube(Plane, Height, r, R, thickness);
    }
    /// <summary>
    /// Copies this tube structure, but with the Wall parameter
    /// set to zero. A shell (open cylinder) will thus be the result.
    /// </summary>
    public Tube AsShell()
    {
      // A zero wall makes IsShell true: there are no caps and no inner surface.
      return WithWall(0);
    }
    /// <summary>
    /// Copies this tube structure, but with the Wall parameter
    /// set to infinity. A solid cylinder will thus be the result.
    /// </summary>
    public Tube AsSolid()
    {
      // An infinite wall exceeds both radii, so IsSolid holds.
      return WithWall(double.PositiveInfinity);
    }

    /// <summary>
    /// Computes the position of a point in this tube using
    /// the parameter space [0, 2π] x [-2, +3].
    /// </summary>
    /// <param name="around">Parameter around the axis. Use values [0, 2π].</param>
    /// <param name="along">Parameter along the cylinder axis. Use values [-2, +3].</param>
    public Point3d PointAt(double around, double along)
    {
      // AnnulusAt reduces the [-2, 3] parameter to [0, 1] on one surface and gives that surface's
      // end radii and elevations.
      along = AnnulusAt(along, out double r1, out double r2, out double e1, out double e2);
      return PointAt(around, along, r1, r2, e1, e2);
    }

    /// <summary>
    /// Computes the normal (outward) axis at a point in this tube using
    /// the parameter space [0, 2π] x [-2, +3].
    /// </summary>
    /// <param name="around">Parameter along the surface. Use values [0, 2π].</param>
    /// <param name="along">Parameter along the cylinder axis. Use values [-2, +3].</param>
    public Vector3d NormalAt(double around, double along)
    {
      along = AnnulusAt(along, out double r1, out double r2, out double e1, out double e2);
      return NormalAt(around, along, r1, r2, e1, e2);
    }

    /// <summary>
    /// Computes the coordinate system of a point in this tube
    /// using the parameter space [0, 2π] x [-2, +3].
    /// </summary>
    /// <param name="around">Parameter along the surface. Use values [0, 2π].</param>
    /// <param name="along">Parameter along the cylinder axis. Use values [-2, +3].</param>
    public Plane TangentAt(double around, double along)
    {
      // The first plane uses the around direction as X and the normal as Y. The second keeps X and
      // takes the first plane's reversed Z as Y, so the result's Y is perpendicular to both the
      // around direction and the normal and runs along the profile, and its Z is the normal.
      Plane unstraight = new Plane(PointAt(around, along), AroundAt(around), NormalAt(around, along));
      return new Plane(unstraight.Origin, unstraight.XAxis, -unstraight.ZAxis);
    }

    /// <summary>
    /// Maps an axial parameter in [-2, +3] onto one of the surfaces
    /// of this tube. [0, 1] is the outer cone, [-1, 0] the lower cap,
    /// [1, 2] the upper cap, and [-2, -1] and [2, 3] the inner cone.
    /// </summary>
    /// <param name="along">
    /// Input axial parameter, that will be mapped to either the inner,
    /// outer, upper or lower surface of this tube.
    /// </param>
    /// <param name="r1">
    /// The ingress radius of the prism.
    /// </param>
    /// <param name="r2">
    /// The egress radius of the prism.
    /// </param>
    /// <param name="e1">
    /// The height of the ingress circle of the prism.
    /// </param>
    /// <param name="e2">
    /// The height of the egress circle of the prism.
    /// </param>
    /// <returns>
    /// Normalized axial parameter in [0.0, 1.0].
    /// </returns>
    public double AnnulusAt(double along, out double r1, out double r2, out double e1, out double e2)
    {
      // Clipping comes first, so values outside [-2, 3] snap to the nearest end surface instead of
      // reaching the exception.
      along = Maths.Clip(along, -2, 3);

      // Outer cone
      if (along >= 0 && along <= 1)
      {
        r1 = Radius1;
        r2 = Radius2;
        e1 = 0;
        e2 = Height;
        return along;
      }

      // Lower cap
      if (along >= -1 && along < 0)
      {
        // The lower cap runs outward, from the inner radius to the outer one, at elevation 0.
        r1 = Radius1Inner;
        r2 = Radius1;
        e1 = 0;
        e2 = 0;
        return along + 1;
      }

      // Upper cap
      if (along > 1 && along <= 2)
      {
        // The upper cap runs inward, from the outer radius to the inner one, at elevation Height.
        r1 = Radius2;
        r2 = Radius2Inner;
        e1 = Height;
        e2 = Height;
        return along - 1;
      }

      // Inner cone, towards the bottom
      if (along >= -2 && along < -1)
      {
        // With no inner bottom radius this segment collapses to the single point on the axis at
        // the base.
        if (Radius1Inner.Equals(0))
        {
          r1 = 0;
          r2 = 0;
          e1 = 0;
          e2 = 0;
        }
        else
        {
          if (Radius2Inner.Equals(0))
          {
            r1 = 0;
            e1 = ApexElevation(Height, Wall, Radius1, Radius2);
          }
          else
          {
            r1 = Radius2Inner;
            e1 = Height;
          }
          r2 = Radius1Inner;
          e2 = 0;
        }

        // The same [0, 1] parameter is returned even when the surface is degenerate.
        return along + 2;
      }

      // Inner cone, from the top
      if (along > 2 && along <= 3)
      {
        // With no inner top radius this segment collapses to the axis point at Height.
        if (Radius2Inner.Equals(0))
        {
          r1 = 0;
          r2 = 0;
          e1 = Height;
          e2 = Height;
        }
        else
        {
          r1 = Radius2Inner;
          e1 = Height;
          if (Radius1Inner.Equals(0))
          {
            r2 = 0;
            e2 = ApexElevation(Height, Wall, Radius1, Radius2);
          }
          else
          {
            r2 = Radius2Inner;
            e2 = Height;
          }
        }

        return along - 2;
      }

      throw new ArgumentException("'Along' parameter must be in the domain [-2, +3].");
    }

    /// <summary>
    /// Computes a point at a specific circumference on one of the
    /// cross-sectional circles of this prism. If the angle is 0,
    /// the point will be at the 3'o'clock position.
    /// </summary>
    /// <param name="φ">
    /// Around parameter. The interval is open at 2π,
    /// which coincides with 0.
    /// </param>
    /// <param name="τ">
    /// Normalized along parameter. A value of 0 yields a point on the ingress circle,
    /// and a value of 1 yields a point on the egress circle. 
    /// </param>
    /// <param name="r1">
    /// The ingress (cross-axial) radius on the [0.0, 1.0] annulus.
    /// </param>
    /// <param name="r2">
    /// The egress (cross-axial) radius on the [0.0, 1.0] annulus.
    /// </param>
    /// <param name="e1">
    /// The ingress (along-axial) elevation on the [0.0, 1.0] annulus.
    /// </param>
    /// <param name="e2">
    /// The egress (along-axial) elevation on the [0.0, 1.0] annulus.
    /// </param>
    /// <returns>
    /// A 3D location.
    /// </returns>
    private Point3d PointAt(double φ, double τ, double r1, double r2, double e1, double e2)
    {
      // Radius and elevation are both interpolated linearly between the end circles. For example,
      // τ = 0.5 with r1 = 2 and r2 = 4 gives radius 3.
      double r = (1 - τ) * r1 + τ * r2;
      double z = (1 - τ) * e1 + τ * e2;

      double x = r * Math.Cos(φ);
      double y = r * Math.Sin(φ);

      return Plane.PointAt(x, y, z);
    }

    /// <summary>
    /// Computes the outward axis at a specific circumference on one
    /// of the cross-sectional circles of this prism. If the angle is 0,
    /// the normal will be at the 3'o'clock position.
    /// </summary>
    /// <param name="φ">
    /// Around parameter. The interval is open at 2π,
    /// which coincides with 0.
    /// </param>
    /// <param name="τ">
    /// Normalized along parameter.
    /// </param>
    /// <param name="r1">
    /// The ingress (cross-axial) radius on the [0.0, 1.0] annulus.
    /// </param>
    /// <param name="r2">
    /// The egress (cross-axial) radius on the [0.0, 1.0] annulus.
    /// </param>
    /// <param name="e1">
    /// The ingress (along-axial) elevation on the [0.0, 1.0] annulus.
    /// </param>
    /// <param name="e2">
    /// The egress (along-axial) elevation on the [0.0, 1.0] annulus.
    /// </param>
    /// <returns>
    /// A 3D vector.
    /// </returns>
    private Vector3d NormalAt(double φ, double τ, double r1, double r2, double e1, double e2)
    {
      // The profile direction (ri, ex) in the local x–z plane is turned a quarter turn to (ex,
      // -ri). On the lower cap ri > 0, so the normal points to -Z. On the upper cap ri < 0, so it
      // points to +Z.
      double ri = r2 - r1;
      double ex = e2 - e1;
      var N = new Vector3d(ex, 0, -ri);
      N.Rotate(φ, Vector3d.ZAxis);
      // The rotated local vector is mapped into world space by taking the difference of two plane
      // points, which leaves the translation out.
      N = (Plane.PointAt(N.X, N.Y, N.Z) - Plane.Origin);
      N.Unitize();
      return N;
    }

    /// <summary>
    /// Computes the tangential direction around the axis
    /// at a particular angle.
    /// </summary>
    /// <param name="φ">
    /// Around parameter. The interval is open at 2π,
    /// which coincides with 0.
    /// </param>
    /// <returns>
    /// A 3D vector.
    /// </returns>
    private Vector3d AroundAt(double φ)
    {
      // This is the derivative of (cos φ, sin φ), so the direction is counter-clockwise about the
      // plane's Z axis.
      return Plane.PointAt(-Math.Sin(φ), Math.Cos(φ)) - Plane.Origin;
    }

    /// <summary>
    /// Calculates the parameters of the closest point
    /// on the surface of this tube.
    /// </summary>
    /// <param name="point">
    /// The point to project onto this tube.
    /// </param>
    /// <param name="around">
    /// The azimuthal angle in [0, 2π[ of the closest point.
    /// </param>
    /// <param name="along">
    /// Normalized along parameter in [-2.0, +3.0].
    /// </param>
    /// <returns>
    /// <see langword="true"/> on success;
    /// <see langword="false"/> otherwise.
    /// </returns>
    public bool ClosestParameters(Point3d point, out double around, out double along)
    {
      Plane.ClosestParameter(point, out double local_x, out double local_y);
      // A point on the axis has no defined azimuth and is given 0.
      if (local_x == 0 && local_y == 0) around = 0;
      else around = Maths.Wrap(Math.Atan2(local_y, local_x), 0, 2.0 * Math.PI);
      
      double closest = double.PositiveInfinity;
      along = 0;

      var lines = ProfileLines;
      // The profile lies at angle 0 in the plane's XZ half-plane. Rotating it to the point's
      // azimuth puts the point and the profile in the same half-plane.
      var xf = Transform.Rotation(around, Plane.Normal, Plane.Origin);
      for (int i = 0; i < lines.Length; i++)
      {
        // Segments that are absent for this shape stay Line.Unset and are skipped.
        if (lines[i].IsValid)
        {
          Line local = lines[i];

          // Transform the profile only and not the point to avoid
          // expensive sin and cos calculations along the circle.
          local.Transform(xf);
          // Clipping keeps the foot point on the segment, so the distance is to the segment and
          // not to its infinite line.
          double t = local.ClosestParameter(point).Clip(0.0, 1.0);
          Point3d X = local.PointAt(t);
          double d = X.DistanceTo(point);
          if (d < closest)
          {
            closest = d;
            // Slot i covers along values [i - 2, i - 1], which matches the ranges AnnulusAt
            // decodes. For example, slot 2 gives [0, 1], the outer cone.
            along = (i - 2) + t;
          }
        }
      }

      // This method always reports success.
      return true;
    }

    /// <summary>
    /// Vertical centerline in a cylinder, one end to the other.
    /// </summary>
    public Line Axis => new Line(Plane.Origin, Plane.PointAt(0, 0, Height));

    /// <summary>
    /// Linked points describing the shape from the side.
    /// This polyline is rotated around the axis to form a cylinder.
    /// </summary>
    public Polyline Profile
    {
      get
      {
        Polyline profile = new Polyline();

        Point3d p0 = Plane.Origin;
        Point3d p1 = Plane.PointAt(Radius1, 0, 0);
        Point3d p2 = Plane.PointAt(Radius2, 0, Height);
        Point3d p3 = Plane.PointAt(0, 0, Height);

        // A shell is just the outer side line, with no caps.
        if (IsShell)
        {
          var line = new Polyline();
          line.Add(p1);
          line.Add(p2);
          return line;
        }
        else if (IsSolid)
        {
          // For a solid, a zero end radius collapses that cap, so the polyline has no axis point
          // at that end.
          if (Radius1.Equals(0))
          {
            if (Radius2.Equals(0))
            {
              var line = new Polyline();
              line.Add(p1);
              line.Add(p2);
              return line;
            }
            else
            {
              var L = new Polyline();
              L.Add(p1);
              L.Add(p2);
              L.Add(p3);
              return L;
            }
          }
          else
          {
            if (Radius2.Equals(0))
            {
              var L = new Polyline();
              L.Add(p0);
              L.Add(p1);
              L.Add(p2);
              return L;
            }
            else
            {
              var L = new Polyline();
              L.Add(p0);
              L.Add(p1);
              L.Add(p2);
              L.Add(p3);
              return L;
            }
          }
        }
        else
        {
          // In a hollow tube the polyline runs from the inner top (or the apex), to the inner
          // bottom, outer bottom, outer top and inner top, then back to the apex when the hole
          // narrows upward.
          if (Radius1Inner > 0)
            if (Radius2Inner.Equals(0))
              profile.Add(ApexInner);
            else
              profile.Add(Plane.PointAt(Radius2Inner, 0, Height));

          if (Radius1 > 0)
            profile.Add(Plane.PointAt(Radius1Inner, 0, 0));

          profile.Add(Plane.PointAt(Radius1, 0, 0));
          profile.Add(Plane.PointAt(Radius2, 0, Height));

          if (Radius2 > 0)
            profile.Add(Plane.PointAt(Radius2Inner, 0, Height));

          if (Radius2Inner > 0)
            if (Radius1Inner.Equals(0))
              profile.Add(ApexInner);
        }

        return profile;
      }
    }

    private Line[] ProfileLines
    {
      get
      {
        var plane = Plane;
        var height = Height;

        Point3d P1(double r)
        {
          return plane.PointAt(r, 0, 0);
        }

        Point3d P2(double r)
        {
          return plane.PointAt(r, 0, height);
        }

        // The slot order must stay as it is: ClosestParameters turns the slot index into the along
        // parameter.
        Line[] lines = new Line[] {
          Line.Unset, // 0 - Inner cone between O0 and O1.
          Line.Unset, // 1 - End cap O0.
          Line.Unset, // 2 - Outer cone between O0 and O1.
          Line.Unset, // 3 - End cap O1.
          Line.Unset, // 4 - Inner cone between O1 and O0.
        };
        
        lines[2] = new Line(P1(Radius1), P2(Radius2));

        // A shell has only the outer cone.
        if (IsShell) return lines;

        if (Radius1 > 0)
          lines[1] = new Line(P1(Radius1Inner), P1(Radius1));

        if (Radius2 > 0)
          lines[3] = new Line(P2(Radius2), P2(Radius2Inner));

        // The inner cone runs from top to bottom in slot 0. When it narrows upward it is stored
        // from the top towards the apex in slot 4 instead, matching the two inner ranges in AnnulusAt.
        if (Radius1Inner > 0)
        {
          if (Radius2Inner.Equals(0))
            lines[0] = new Line(ApexInner, P1(Radius1Inner));
          else
            lines[0] = new Line(P2(Radius2Inner), P1(Radius1Inner));
        }

        if (Radius2Inner > 0)
        {
          if (Radius1Inner.Equals(0))
            lines[4] = new Line(P2(Radius2Inner), ApexInner);
        }
        
        return lines;
      }
    }

    /// <summary>
    /// Creates a surface brep of this cylinder.
    /// </summary>
    public Brep ToBrep()
    {
      var polyline = Profile;
      // A revolution surface needs at least one segment, so fewer than two points give no brep.
      if (polyline is null || polyline.Count < 2)
        return null;

      Brep mesh = Brep.CreateFromRevSurface(
        RevSurface.Create(polyline, Axis),
        false, false);

      // The polyline is revolved as one surface, and the corners become kinks inside a single
      // face. Splitting them gives one face per profile segment.
      mesh.Faces.SplitKinkyFaces();

      return mesh;
    }

    /// <summary>
    /// Creates a polygonal approximation of this cylinder.
    /// </summary>
    /// <param name="around">
    /// Number of facets along the rotation of the profile (radially).
    /// </param>
    /// <param name="along">
    /// Number of facets along the profile (axially).
    /// </param>
    /// <param name="cap">
    /// Number of facets between inner and outer circle in each cap.
    /// </param>
    public Mesh ToMesh(int around = 30, int along = 1, int cap = 1)
    {
      var mesh = new Mesh();

      // Surfaces are appended in the order outer, caps, inner. Normals are computed only once all
      // faces exist.
      AppendOuterFace(mesh, around, along);
      if (IsShell)
      {
        mesh.Normals.ComputeNormals();
        return mesh;
      }
      AppendBottomCap(mesh, around, cap);
      AppendTopCap(mesh, around, cap);
      if (IsSolid)
      {
        mesh.Normals.ComputeNormals();
        return mesh;
      }
      AppendInnerFace(mesh, around, along);
      mesh.Normals.ComputeNormals();

      return mesh;
    }

    /// <summary>
    /// Creates surfaces for the outer surface of this cylinder model.
    /// </summary>
    /// <param name="mesh">Output mesh.</param>
    /// <param name="around">
    /// Number of facets along the rotation of the profile (radially).
    /// </param>
    /// <param name="along">
    /// Number of facets along the profile (axially).
    /// </param>
    private void AppendOuterFace(Mesh mesh, int around, int along)
    {
      AppendAnnulus(mesh,
        Edge(true, true), Edge(false, true),
        around, along);
    }

    /// <summary>
    /// Creates surfaces for the inner surface of this cylinder model.
    /// </summary>
    /// <param name="mesh">Output mesh.</param>
    /// <param name="around">
    /// Number of facets along the rotation of the profile (radially).
    /// </param>
    /// <param name="along">
    /// Number of facets along the profile (axially).
    /// </param>
    private void AppendInnerFace(Mesh mesh, int around, int along)
    {
      if (IsSolid)
        return;

      if (Radius1Inner.Equals(0))
      {
        // Inner cone from the top circle down to the apex
        var apex = ApexInner;
        // The facet count along the inner cone scales with the apex distance relative to the tube
        // height, and is at least 1.
        along = (int)Math.Round(Plane.PointAt(0, 0, Height).DistanceTo(apex) / Math.Abs(Height));
        along = Math.Max(along, 1);
        AppendAnnulus(mesh, Edge(false, false), apex, around, along);
      }
      else if (Radius2Inner.Equals(0))
      {
        // Inner cone from the apex down to the bottom circle
        var apex = ApexInner;
        along = (int)Math.Round(Plane.Origin.DistanceTo(apex) / Math.Abs(Height));
        along = Math.Max(along, 1);
        AppendAnnulus(mesh, apex, Edge(true, false), around, along);
      }
      else
      {
        // Inner cone between both inner circles
        AppendAnnulus(mesh,
          Edge(false, false), Edge(true, false),
          around, along);
      }
    }

    /// <summary>
    /// Creates surfaces for the bottom surface of this cylinder model.
    /// The bottom is the radius Radius1.
    /// </summary>
    /// <param name="mesh">Output mesh.</param>
    /// <param name="around">
    /// Number of facets along the rotation of the profile (radially).
    /// </param>
    /// <param name="cap">
    /// Number of facets between inner and outer cap circle.
    /// </param>
    private void AppendBottomCap(Mesh mesh, int around, int cap)
    {
      AppendAnnulus(mesh,
        Edge(true, false), Edge(true, true),
        around, cap);
    }

    /// <summary>
    /// Creates surfaces for the top surface of this cone model.
    /// The top is the radius Radius2 plus the height.
    /// </summary>
    /// <param name="mesh">Output mesh.</param>
    /// <param name="around">
    /// Number of facets along the rotation of the profile (radially).
    /// </param>
    /// <param name="cap">
    /// Number of facets between inner and outer cap circle.
    /// </param>
    private void AppendTopCap(Mesh mesh, int around, int cap)
    {
      AppendAnnulus(mesh,
        Edge(false, true), Edge(false, false),
        around, cap);
    }

    /// <summary>
    /// Appends surfaces to a mesh using a profile and a pivot point.
    /// </summary>
    /// <param name="mesh">The mesh to alter.</param>
    /// <param name="c0">A circle to rotate around the plane normal.</param>
    /// <param name="p1">A 3D point that forms the mesh profile.</param>
    /// <param name="around">
    /// Number of facets along the rotation of the profile (radially).
    /// </param>
    /// <param name="between">
    /// Number of facets along the profile. One facet yields a frustrum.
    /// </param>
    private void AppendAnnulus(Mesh mesh,
      Circle c0, Point3d p1,
      int around, int between)
    {
      // Use a zero-radius circle in place of the point.
      Plane pl = c0.Plane;
      pl.Origin = p1;
      AppendAnnulus(mesh, c0, new Circle(pl, 0), around, between);
    }

    /// <summary>
    /// Appends surfaces to a mesh using a profile and a pivot point.
    /// </summary>
    /// <param name="mesh">The mesh to alter.</param>
    /// <param name="p0">A 3D point that forms the mesh profile.</param>
    /// <param name="c1">A circle to rotate around the plane normal.</param>
    /// <param name="around">
    /// Number of facets along the rotation of the profile (radially).
    /// </param>
    /// <param name="between">
    /// Number of facets along the profile. One facet yields a frustrum.
    /// </param>
    private void AppendAnnulus(Mesh mesh,
      Point3d p0, Circle c1,
      int around, int between)
    {
      // Use a zero-radius circle in place of the point.
      Plane pl = c1.Plane;
      pl.Origin = p0;
      AppendAnnulus(mesh, new Circle(pl, 0), c1, around, between);
    }

    /// <summary>
    /// Appends surfaces to a mesh between two circles.
    /// </summary>
    /// <param name="mesh">The mesh to alter.</param>
    /// <param name="c0">A circle ike a polygonal <seealso cref="RevSurface"/>.</param>
    /// <param name="c1">A circle ike a polygonal <seealso cref="RevSurface"/>.</param>
    /// <param name="around">
    /// Number of facets along the rotation of the profile (radially).
    /// </param>
    /// <param name="between">
    /// Number of facets along the profile. One facet yields a frustrum.
    /// </param>
    private void AppendAnnulus(Mesh mesh,
      Circle c0, Circle c1, int around, int between)
    {
      // Each of the around columns holds between + 1 vertices, from c0 to c1. There is no repeated
      // column at 2π.
      var pointsB = new List<Point3d>(around * (between + 1));
      for (int i = 0; i < around; i++)
      {
        double angle = 2.0 * Math.PI * i / around;
        Point3d p0 = c0.PointAt(angle);
        Point3d p1 = c1.PointAt(angle);
        
        pointsB.Add(p0);
        for (int j = 1; j < between; j++)
        {
          double ratio = j / (double)between;
          pointsB.Add((1 - ratio) * p0 + ratio * p1);
        }
        pointsB.Add(p1);
      }

      // The indices are offset by the existing vertex count because several surfaces share one
      // mesh.
      int start = mesh.Vertices.Count;
      var facesB = new List<MeshFace>(around * between);
      for (int i = 0; i < around; i++)
        for (int j = 0; j < between; j++)
        {
          int k = j + i * (between + 1);
          int k1 = k + 1;
          int k2 = k + between + 1;
          // The last column wraps to column 0 to close the seam. For example, around = 4 and
          // between = 1 give 8 vertices, and the faces of column 3 use vertices 6, 7, 1 and 0.
          if (i == around - 1)
            k2 = j;
          int k3 = k2 + 1;
          
          facesB.Add(new MeshFace(start + k, start + k1, start + k3, start + k2));
        }

      mesh.Vertices.AddVertices(pointsB);
      mesh.Faces.AddFaces(facesB);
    }

    /// <summary>
    /// Generates curves that represent this pipe in a wireframe.
    /// </summary>
    /// <param name="aroundWires">
    /// If <see langword="true"/>, circular curves will be generated
    /// at the one to four topmost and bottommost ends.
    /// </param>
    /// <param name="alongWires">
    /// If <see langword="true"/>, a polyline curve of the profile
    /// will be generated.
    /// </param>
    public Curve[] ToWireframe(bool aroundWires, bool alongWires)
    {
      var curves = new List<Curve>(5);

      if (aroundWires)
      {
        // A zero radius would be a point, so no circle is added for it.
        if (Radius1 > 0)
          curves.Add(new ArcCurve(Edge(true, true)));
        if (Radius2 > 0)
          curves.Add(new ArcCurve(Edge(false, true)));
        // A shell has no inner circles.
        if (!IsShell)
        {
          if (Radius1Inner > 0)
            curves.Add(new ArcCurve(Edge(true, false)));
          if (Radius2Inner > 0)
            curves.Add(new ArcCurve(Edge(false, false)));
        }
      }

      if (alongWires)
        curves.Add(new PolylineCurve(Profile));

      return curves.ToArray();
    }

    /// <summary>
    /// Returns a hash value of this pipe.
    /// </summary>
    public override int GetHashCode()
    {
      // Equal tubes always hash equally. The weighted sum lets different radii and heights share a
      // hash, which Equals then separates.
      double unique = 0.1 * Radius1 + 0.23 * Radius2 + 0.87 * Height;
      return Plane.GetHashCode() ^ unique.GetHashCode() ^ Wall.GetHashCode();
    }

    public override bool Equals(object obj)
    {
      if (obj is Tube)
      {
        var other = (Tube)obj;
        return Equals(other);
      }
      return false;
    }

    public bool Equals(Tube other)
    {
      // Every field is compared exactly, with no tolerance.
      if (Plane.Equals(other.Plane))
        if (Radius1.Equals(other.Radius1))
          if (Radius2.Equals(other.Radius2))
            if (Height.Equals(other.Height))
              return Wall.Equals(other.Wall);
      return false;
    }

    public int CompareTo(Tube other)
    {
      // The ordering uses area alone, so different tubes with equal area compare as 0.
      return Area.CompareTo(other.Area);
    }
  }
}
