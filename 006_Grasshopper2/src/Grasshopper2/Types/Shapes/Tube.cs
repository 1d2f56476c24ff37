using Grasshopper2.Extensions;
using Rhino;
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper2.Types.Numeric;
using GrasshopperIO;
using Grasshopper2.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2.Geometry.Surface;

namespace Grasshopper2.Types.Shapes
{
  /// <summary>
  /// A cylindrical or conical tube around one axis.
  /// </summary>
  [IoId("00000000-941c-408f-ab18-f79a802293da")]
  public readonly struct Tube : IEquatable<Tube>, IComparable<Tube>
  {
    #region Constructors

    /// <summary>
    /// Initializes a tube by its defining properties.
    /// </summary>
    /// <param name="plane">Axis and center of the tube.</param>
    /// <param name="height">Height of the tube.</param>
    /// <param name="radius1">First (negative Z side) radius of the tube. May not be negative.</param>
    /// <param name="radius2">Second (positive Z side) radius of the tube. May not be negative.</param>
    /// <param name="wall">Thickness of the tubing wall. If 0, the tube is an open shell; if negative, both radii grow by the thickness; use an infinite value to produce a solid.</param>
    public Tube(Plane plane, double height, double radius1, double radius2, double wall = double.PositiveInfinity)
    {
      if (radius1 < 0) throw new ArgumentException("First radius may not be negative.");
      if (radius2 < 0) throw new ArgumentException("Second radius may not be negative.");
      // A negative wall is read as growth outward: both radii grow by its size and the original
      // radii become the inner face.
      if (wall < 0)
      {
        wall = Math.Abs(wall);
        radius1 += wall;
        radius2 += wall;
      }

      this.Plane = plane;
      this.Height = height;
      this.Radius1 = radius1;
      this.Radius2 = radius2;
      this.Wall = wall;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Axis and center of the tube.
    /// </summary>
    public Plane Plane { get; }

    /// <summary>
    /// Height of the tube.
    /// </summary>
    public double Height { get; }

    /// <summary>
    /// First (negative Z side) radius of the tube.
    /// </summary>
    public double Radius1 { get; }

    /// <summary>
    /// Second (positive Z side) radius of the tube.
    /// </summary>
    public double Radius2 { get; }

    /// <summary>
    /// Thickness of the tubing wall. If 0, the tube is an open shell; an infinite value means a solid.
    /// </summary>
    public double Wall { get; }

    /// <summary>
    /// True if the tube is a surface without thickness.
    /// </summary>
    public bool IsShell => Wall.Equals(0.0);

    /// <summary>
    /// True if the tube is a solid volume.
    /// </summary>
    public bool IsSolid => Wall > Radius1 && Wall > Radius2;

    /// <summary>
    /// True iff the tube is not a cylinder.
    /// </summary>
    public bool IsTapered => !IsCylindrical;

    /// <summary>
    /// True if the tube is a cone-like surface or solid with one point.
    /// </summary>
    public bool IsConical => Radius1.Equals(0.0) ^ Radius2.Equals(0.0);

    /// <summary>
    /// True if the tube is a cylinder-like surface or solid with two circles.
    /// </summary>
    public bool IsCylindrical => Radius1.Equals(Radius2);

    /// <summary>
    /// Inner radius 1, i.e. <see cref="Radius1"/> minus <see cref="Wall"/> but not below zero.
    /// </summary>
    public double Radius1Inner => Math.Max(0.0, Radius1 - Wall);

    /// <summary>
    /// Inner radius 2, i.e. <see cref="Radius2"/> minus <see cref="Wall"/> but not below zero.
    /// </summary>
    public double Radius2Inner => Math.Max(0.0, Radius2 - Wall);

    /// <summary>
    /// The length of the sloped side of the tube.
    /// </summary>
    public double SlantHeight
    {
      get
      {
        double h1 = Math.Abs(Radius1 - Radius2);
        double h2 = Math.Abs(Height);
        return Math.Sqrt(h1 * h1 + h2 * h2);
      }
    }

    /// <summary>
    /// The <see cref="Wall"/> value, limited to <see cref="Radius1"/> or <see cref="Radius2"/>,
    /// whichever is larger. Zero for shells, infinite for infinite walls.
    /// </summary>
    public double EffectiveWall
    {
      get
      {
        if (Wall <= 0.0) return 0.0;
        if (double.IsPositiveInfinity(Wall)) return double.PositiveInfinity;
        return Math.Min(Wall, Math.Max(Radius1, Radius2));
      }
    }

    /// <summary>
    /// The distance between  two points on the inner and outer faces of the wall at right angles
    /// to those faces.
    /// </summary>
    public double PerpendicularWall
    {
      get
      {
        if (Wall <= 0.0) return 0.0;
        if (double.IsPositiveInfinity(Wall)) return double.PositiveInfinity;
        // Divides by the slant length to turn the horizontal wall into its thickness at right
        // angles to the sloped face. Example: wall 1, height 4, radii 5 and 2 gives 4/5 = 0.8.
        double underRoot = Height * Height + Math.Pow(Radius2 - Radius1, 2.0);
        if (underRoot < 0) return 0.0;
        return EffectiveWall * Height / Math.Sqrt(underRoot);
      }
    }

    /// <summary>
    /// Area of the top, bottom and wall surfaces.
    /// </summary>
    public double Area
    {
      get
      {
        double face = ConeArea(Height, Radius1, Radius2);
        if (IsShell) return face;

        double annulus1 = AnnulusArea(Radius1Inner, Radius1);
        double annulus2 = AnnulusArea(Radius2Inner, Radius2);
        if (IsSolid) return face + annulus1 + annulus2;
        // Inner face, outer face and both end rings. A solid has no inner face.
        Tube interior = Interior;
        return ConeArea(interior.Height, interior.Radius1, interior.Radius2) + face + annulus1 + annulus2;
      }
    }

    /// <summary>
    /// Volume of the material of the tube.
    /// </summary>
    public double Volume
    {
      get
      {
        if (IsShell) return 0.0;
        double vOuter = ConeVolume(Height, Radius1, Radius2);
        if (IsSolid) return vOuter;
        // Subtracts the volume of the hollow that Interior describes.
        return vOuter - Interior.Volume;
      }
    }

    /// <summary>
    /// Axis-aligned bounding box of tube.
    /// </summary>
    public BoundingBox BoundingBox
    {
      get
      {
        BoundingBox bbox1 = Edge(lower: true, outer: true).BoundingBox;
        BoundingBox bbox2 = Edge(lower: false, outer: true).BoundingBox;
        return BoundingBox.Union(bbox1, bbox2);
      }
    }

    /// <summary>
    /// Enclosing sphere of the tube.
    /// </summary>
    public Sphere BoundingSphere
    {
      get
      {
        var bot = new Point2d(Radius1, 0.0);
        var top = new Point2d(Radius2, Height);
        Plane sphere = Plane;
        // top is (Radius2, Height) measured from the bottom center, so this checks whether the top
        // rim lies inside the sphere around the bottom rim.
        if (top.DistanceTo(Point2d.Origin) <= Radius1)
        {
          // Lower edge contains top edge.
          return new Sphere(sphere, Radius1);
        }
        else if (bot.DistanceTo(new Point2d(0.0, Height)) <= Radius2)
        {
          // Upper edge contains bottom edge.
          sphere.Origin += sphere.Normal * Height;
          return new Sphere(sphere, Radius2);
        }

        // Otherwise the circle through the bottom edge point, the top edge point and the bottom
        // point opposite bounds the tube.
        var around = new Circle(PointAt(0.0, 0.0), PointAt(0.0, 1.0), PointAt(Math.PI, 0.0));
        sphere.Origin = around.Center;
        return new Sphere(sphere, around.Radius);
      }
    }

    /// <summary>
    /// Returns the circle at the chosen end of the axis.
    /// </summary>
    /// <param name="lower">Select the end.</param>
    /// <param name="outer">Choose the inner or the outer boundary.</param>
    public Circle Edge(bool lower, bool outer)
    {
      if (lower)
      {
        return outer ? new Circle(Plane, Radius1) : new Circle(Plane, Radius1Inner);
      }
      else
      {
        Plane plane = Plane;
        plane.Origin = Plane.PointAt(0, 0, Height);
        return outer ? new Circle(plane, Radius2) : new Circle(plane, Radius2Inner);
      }
    }

    /// <summary>
    /// The solid volume enclosed by the inner face of the tube.
    /// </summary>
    public Tube Interior
    {
      get
      {
        // If we have a shell, the wall is the whole thing.
        if (IsShell) return new Tube(Plane, Height, Radius1, Radius2, double.PositiveInfinity);

        // If we're already a solid, the interior is everything.
        if (IsSolid) return new Tube(Plane, Height, 0.0, 0.0, double.PositiveInfinity);

        double r1 = Radius1Inner;
        double r2 = Radius2Inner;

        // If the end faces are the same way, we just shrink the original tube.
        if (r1 > 0.0 && r2 > 0.0) return new Tube(Plane, Height, r1, r2, double.PositiveInfinity);

        // If both end faces collapse to zero, we again just scale.
        if (r1.Equals(0.0) && r2.Equals(0.0)) return new Tube(Plane, Height, 0.0, 0.0, double.PositiveInfinity);

        // If the end faces are opposed to one another, we must find where the apex lies.
        double h = ApexElevation(Height, Wall, Radius1, Radius2);
        if (r1 > 0.0) return new Tube(Plane, h, r1, 0.0, double.PositiveInfinity);
        Plane plane = Plane;
        // When the bottom inner radius is zero, the cone starts at the apex and rises to the top,
        // so its base plane is moved up to h.
        plane.Origin += plane.ZAxis * h;
        return new Tube(plane, Height - h, 0.0, r2, double.PositiveInfinity);
      }
    }

    /// <summary>
    /// If it exists, the point that the inner faces would meet at the inner central axis.
    /// If such a point does not exist, return <see cref="Point3d.Unset"/> instead.
    /// If the end faces are shared and parallel, return <see cref="Point3d.Unset"/>.
    /// </summary>
    internal Point3d ApexInner
    {
      get
      {
        // Exact equality is used, so a wall that exactly matches a radius puts the apex on that
        // end plane without solving the line.
        if ((Radius1 - Wall).Equals(0.0)) return Plane.Origin;
        if ((Radius2 - Wall).Equals(0.0)) return Plane.PointAt(0.0, 0.0, Height);
        double h = ApexElevation(Height, Wall, Radius1, Radius2);
        if (double.IsInfinity(h)) return Point3d.Unset;
        return Plane.PointAt(0.0, 0.0, h);
      }
    }

    /// <summary>
    /// If it exists, the point that the outer faces would meet at the outer central axis.
    /// If such a point does not exist, return <see cref="Point3d.Unset"/> instead.
    /// If the end faces are shared and parallel, return <see cref="Point3d.Unset"/>.
    /// </summary>
    internal Point3d ApexOuter
    {
      get
      {
        if (Radius1.Equals(0.0)) return Plane.Origin;
        if (Radius2.Equals(0.0)) return Plane.PointAt(0.0, 0.0, Height);
        double h = ApexElevation(Height, 0.0, Radius1, Radius2);
        if (double.IsInfinity(h)) return Point3d.Unset;
        return Plane.PointAt(0.0, 0.0, h);
      }
    }

    /// <summary>
    /// Solves the line through (r1, 0) and (r2, height) in the (radius, elevation) plane for the
    /// elevation where radius equals `wall`. Passing wall = 0 gives the outer apex. Example: height
    /// 10, r1 4, r2 2, wall 1 gives m = -5, c = 20, so the result is 15. The result can fall
    /// outside 0..height.
    /// </summary>
    static double ApexElevation(double height, double wall, double r1, double r2)
    {
      // The apex goes where the sides of the conical surface meet on the central axis.
      if (r1.Equals(r2))
      {
        // Sides are parallel.
        return double.PositiveInfinity;
      }
      // Work out the linear equation here.
      double m = height / (r2 - r1);
      double c = -m * r1;
      return m * wall + c;
    }

    #endregion

    #region Static Methods

    static double ConeArea(double height, double r1, double r2)
    {
      double x = (r2 - r1) * (r2 - r1);
      double y = height * height;
      double h1 = Math.Sqrt(x + y);
      return Math.PI * (r1 + r2) * h1;
    }

    static double ConeVolume(double height, double r1, double r2)
    {
      double rr = r1 * r1;
      double RR = r2 * r2;
      double rR = r1 * r2;
      // Frustum volume πh(r1² + r2² + r1r2)/3. Abs lets negative heights give positive volume.
      return Math.PI / 3 * Math.Abs(height) * (rr + RR + rR);
    }

    static double AnnulusArea(double r1, double r2)
    {
      if (r1.Equals(r2)) return 0.0;
      // The names are swapped, but Abs makes the order of the radii irrelevant.
      double big = Math.PI * r1 * r1;
      double small = Math.PI * r2 * r2;
      return Math.Abs(big - small);
    }

    #endregion

    #region Printing and Parsing

    /// <summary>
    /// Human-friendly representation of a tube.
    /// </summary>
    /// <returns>Human-friendly representation.</returns>
    public override string ToString()
    {
      return ToString(NumberFormat.Honest);
    }

    /// <summary>
    /// Human-friendly representation of a tube, formatted to
    /// a style.
    /// </summary>
    /// <param name="formatting">Style of formatting numbers.</param>
    /// <returns>Human-friendly string.</returns>
    public string ToString(NumberFormat formatting)
    {
      string shape = string.Empty;
      string radius = string.Empty;
      string height = formatting.Format(Height);
      if (IsCylindrical)
      {
        if (IsShell) shape = "Thin cylinder";
        else if (IsSolid) shape = "Solid cylinder";
        else shape = "Tubular cylinder";
        radius = formatting.Format(Radius1);
      }
      else if (IsConical)
      {
        if (IsShell) shape = "Thin cone";
        else if (IsSolid) shape = "Solid cone";
        else shape = "Tubular cone";
        radius = formatting.Format(Radius1) + "~" + formatting.Format(Radius2);
      }
      else
      {
        if (IsShell) shape = "Thin trunc";
        else if (IsSolid) shape = "Solid trunc";
        else shape = "Tubular trunc";
        radius = formatting.Format(Radius1) + "~" + formatting.Format(Radius2);
      }
      return shape + " (r:" + radius + ", h:" + height + ")";
    }

    #endregion

    #region Methods

    /// <summary>
    /// Adjust the placement of the tube.
    /// </summary>
    /// <param name="plane">New placement of tube.</param>
    /// <returns>Tube with different placement.</returns>
    public Tube WithPlane(Plane plane)
    {
      return new Tube(plane, Height, Radius1, Radius2, Wall);
    }

    /// <summary>
    /// Set the length of the tube.
    /// </summary>
    /// <param name="height">New height of tube.</param>
    /// <returns>A tube with that height.</returns>
    public Tube WithHeight(double height)
    {
      if (Height.Equals(height)) return this;
      return new Tube(Plane, height, Radius1, Radius2, Wall);
    }

    /// <summary>
    /// Adjust the height of the tube, but maintain its cone angle and first radius.
    /// If either the old or the new height is zero, a cylinder with the first radius is made.
    /// Otherwise, the second radius follows the sides of the tube to the chosen height,
    /// stopping at the apex if the sides meet before it.
    /// </summary>
    /// <param name="height">New height of tube.</param>
    /// <returns>Tube with new height.</returns>
    public Tube ModifyHeight(double height)
    {
      if (Height.Equals(height)) return this;
      if (Height.Equals(0.0) || height.Equals(0.0)) return new Tube(Plane, height, Radius1, Radius1, Wall);
      double dR_dx = (Radius2 - Radius1) / Height;
      double del_R = Radius1 + dR_dx * height;
      if (del_R < 0)
      {
        del_R = 0.0;
        height = -Radius1 / dR_dx;
      }
      return new Tube(Plane, height, Radius1, del_R, Wall);
    }

    /// <summary>
    /// Adjust the end radii of the tube.
    /// </summary>
    /// <param name="radius1">New first radius of the tube.</param>
    /// <param name="radius2">New second radius of the tube.</param>
    /// <returns>A tube with those radii.</returns>
    public Tube WithRadii(double radius1, double radius2)
    {
      if (Radius1.Equals(radius1) && Radius2.Equals(radius2)) return this;
      return new Tube(Plane, Height, radius1, radius2, Wall);
    }

    /// <summary>
    /// Set the wall thickness of the tube.
    /// </summary>
    /// <param name="thickness">New wall thickness of the tube. If 0, the tube
    /// will be an open shell; if negative, the radii grow by the thickness. Use an infinite value to produce a solid.</param>
    /// <returns>A tube with that wall thickness.</returns>
    public Tube WithWall(double thickness)
    {
      if (Wall.Equals(thickness)) return this;

      // Matches the constructor's handling of a negative wall, which is applied here first. The
      // constructor then receives a positive wall and grows nothing again.
      double r1 = Radius1, r2 = Radius2;
      if (thickness < 0)
      {
        r1 -= thickness;
        r2 -= thickness;
        thickness = Math.Abs(thickness);
      }

      return new Tube(Plane, Height, r1, r2, thickness);
    }

    /// <summary>
    /// Turns the tube into just its outer shell face.
    /// </summary>
    public Tube AsShell()
    {
      return WithWall(0.0);
    }

    /// <summary>
    /// Turns the tube into a solid piece of material.
    /// </summary>
    public Tube AsSolid()
    {
      return WithWall(double.PositiveInfinity);
    }

    /// <summary>
    /// Performs the parametrization of a tube.
    /// </summary>
    /// <param name="around">Angle fraction of the tube, measured in radians and not restricted by bounds.</param>
    /// <param name="along">Along the tube: 0 to 1 along the outer face, 1 to 2 across the top annulus,
    /// -1 to 0 across the bottom annulus, -2 to -1 and 2 to 3 along the inner face.</param>
    /// <returns>A location on the tube.</returns>
    public Point3d PointAt(double around, double along)
    {
      along = AnnulusAt(along, out double r1, out double r2, out double e1, out double e2);
      return PointAt(around, along, r1, r2, e1, e2);
    }

    /// <summary>
    /// Gets the outwards facing normal at a given parameter.
    /// </summary>
    /// <param name="around">Angle fraction of the tube, measured in radians and not restricted by bounds.</param>
    /// <param name="along">Along the tube: 0 to 1 along the outer face, 1 to 2 across the top annulus,
    /// -1 to 0 across the bottom annulus, -2 to -1 and 2 to 3 along the inner face.</param>
    /// <returns>The direction the surface is facing at that point.</returns>
    public Vector3d NormalAt(double around, double along)
    {
      along = AnnulusAt(along, out double r1, out double r2, out double e1, out double e2);
      return NormalAt(around, along, r1, r2, e1, e2);
    }

    /// <summary>
    /// Gets the point and tangent plane of the tube at the given parameters.
    /// </summary>
    /// <param name="around">Angle fraction of the tube, measured in radians and not restricted by bounds.</param>
    /// <param name="along">Along the tube: 0 to 1 along the outer face, 1 to 2 across the top annulus,
    /// -1 to 0 across the bottom annulus, -2 to -1 and 2 to 3 along the inner face.</param>
    /// <returns>The location and tangent plane of the surface at the chosen parameters.</returns>
    public Plane TangentAt(double around, double along)
    {
      var plane = new Plane(
        PointAt(around, along),
        AroundAt(around), NormalAt(around, along));
      // The plane is rebuilt from X and the normal so its Z axis is the surface normal. The first
      // constructor takes those two vectors as the X and Y axes.
      return new Plane(plane.Origin, plane.XAxis, -plane.ZAxis);
    }

    /// <summary>
    /// Measure the curvature of the tube around the given parameters.
    /// The flat end faces have zero curvature, the inner face has negative curvature.
    /// </summary>
    /// <param name="around">Angle fraction of the tube, measured in radians and not restricted by bounds.</param>
    /// <param name="along">Along the tube: 0 to 1 along the outer face, 1 to 2 across the top annulus,
    /// -1 to 0 across the bottom annulus, -2 to -1 and 2 to 3 along the inner face.</param>
    /// <returns>Curvature measurement at the chosen parameters.</returns>
    public SurfaceCurvature CurvatureAt(double around, double along)
    {
      double t = AnnulusAt(along, out double r1, out double r2, out double e1, out double e2);
      double r = (1 - t) * r1 + t * r2;
      double curvature = 0;
      if (r > 0)
      {
        double run = r2 - r1;
        double rise = e2 - e1;
        double hyp = Math.Sqrt(run * run + rise * rise);
        if (hyp > 0) curvature = Math.Abs(rise) / (hyp * r);
        // The test uses the unclipped `along`, so values beyond -2 or 3 still count as inner.
        if (along < -1.0 || along > 2.0) curvature = -curvature; // Inner faces.
      }
      Plane tangent = TangentAt(around, along);
      return SurfaceCurvature.Create(curvature, 0.0, new Point2d(around, along), tangent);
    }

    /// <summary>
    /// Compute the radii and elevations around axis, parametrized as <paramref name="along"/>,
    /// covering the outer face, both end faces and the inner face.
    /// </summary>
    /// <param name="along">Within the domain [-2, +3].
    /// Between 0 and 1: use the outer radii.
    /// Between -1 and 0: use the wall thickness at the bottom.
    /// Between 1 and 2: use the wall thickness at the top.
    /// Between -2 and -1, or 2 and 3: use the inner radii.</param>
    /// <param name="r1">The radius at the e1 elevation.</param>
    /// <param name="r2">The radius at the e2 elevation.</param>
    /// <param name="e1">An elevation measured along the axis of the tube.</param>
    /// <param name="e2">An elevation measured along the axis of the tube.</param>
    /// <returns>Fraction of the range [0,1] which is mapped to radial elevation.</returns>
    public double AnnulusAt(double along, out double r1, out double r2, out double e1, out double e2)
    {
      // Squash along to the domain.
      along = Maths.Clip(along, -2, +3);

      // Ranges overlap only at 0 and 1, which belong to the outer face. At -1 and 2, the end
      // annuli and the inner face meet; -1 goes to the bottom annulus and 2 to the top annulus.
      if (along >= 0 && along <= 1)
      {
        // Outer radius value.
        r1 = Radius1;
        r2 = Radius2;
        e1 = 0.0;
        e2 = Height;
        return along;
      }
      else if (along >= -1 && along < 0)
      {
        // Wall thickness.
        r1 = Radius1Inner;
        r2 = Radius1;
        e1 = 0.0;
        e2 = 0.0;
        return along + 1;
      }
      else if (along > 1 && along <= 2)
      {
        // Wall thickness at the other end.
        r1 = Radius2;
        r2 = Radius2Inner;
        e1 = Height;
        e2 = Height;
        return along - 1;
      }
      else if (along >= -2 && along < -1)
      {
        // Inner radius values.
        if (Radius1Inner.Equals(0.0))
        {
          r1 = 0;
          r2 = 0;
          e1 = 0;
          e2 = 0;
        }
        else
        {
          if (Radius2Inner.Equals(0.0))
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
        return along + 2;
      }
      else if (along > 2 && along <= 3)
      {
        if (Radius2Inner.Equals(0.0))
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

          if (Radius1Inner.Equals(0.0))
          {
            r2 = 0;
            e2 = ApexElevation(Height, Wall, Radius1, Radius2);
          }
          else
          {
            // Here r2 takes the top inner radius, so with both inner radii nonzero this range
            // stays on the top circle.
            r2 = Radius2Inner;
            e2 = Height;
          }
        }
        return along - 2;
      }
      else
      {
        throw new ArgumentException("'Along' parameter must be in the domain [-2, +3].");
      }
    }

    Point3d PointAt(double φ, double τ, double r1, double r2, double e1, double e2)
    {
      double r = (1 - τ) * r1 + τ * r2;
      double x = (1 - τ) * e1 + τ * e2;
      double x0 = r * Math.Cos(φ);
      double y0 = r * Math.Sin(φ);
      return Plane.PointAt(x0, y0, x);
    }

    Vector3d NormalAt(double φ, double τ, double r1, double r2, double e1, double e2)
    {
      // Construct the normal to the profile, then rotate it around 
      // the Z axis by φ.
      double r_dy = r2 - r1;
      double h_dy = e2 - e1;
      // The normal of the profile direction (dr, dh) in the XZ plane is (dh, 0, -dr). It points
      // outward when the profile runs up the outer face, and inward for segments run in the other
      // direction.
      var vGreenNode = new Vector3d(h_dy, 0.0, -r_dy);
      vGreenNode.Rotate(φ, Vector3d.ZAxis);
      // Maps the local vector into world space through the plane, using a point difference so the
      // origin cancels.
      vGreenNode = Plane.PointAt(vGreenNode.X, vGreenNode.Y, vGreenNode.Z) - Plane.Origin;
      vGreenNode.Unitize();
      return vGreenNode;
    }

    Vector3d AroundAt(double φ)
    {
      // Tangent to the circle at angle φ, in world coordinates.
      return Plane.PointAt(-Math.Sin(φ), Math.Cos(φ)) - Plane.Origin;
    }

    /// <summary>
    /// Turn a negative height tube into a positive height one.
    /// </summary>
    /// <returns>Copy of tube, where plane normal faces the other way.</returns>
    public Tube ToCanonicalForm()
    {
      if (Height < 0)
      {
        var plane = Plane;
        plane.Origin += plane.Normal * Height;
        return new Tube(plane, -Height, Radius2, Radius1, Wall);
      }
      return this;
    }

    /// <summary>
    /// Find the closest parameter and around angle to a point from the tube.
    /// The closest point may not be directly on the material of the tube, but if the point
    /// was generated by <see cref="PointAt(double, double)"/>, then the parameters retrieved
    /// and passed through <see cref="PointAt(double, double)"/> again will return the same value.
    /// </summary>
    /// <param name="point">Point to project to tube.</param>
    /// <param name="around">Angle fraction of tube at closest point.</param>
    /// <param name="along">Along tube value at closest point.</param>
    /// <returns>True on success, false on failure.</returns>
    public bool ClosestParameters(Point3d point, out double around, out double along)
    {
      // Measure closest in 2D.
      Plane.ClosestParameter(point, out double x, out double y);
      // A point on the axis has no defined angle, so 0 is used.
      if (x == 0.0 && y == 0.0) around = 0.0;
      else around = Maths.Wrap(Math.Atan2(y, x), 0.0, 2.0 * Math.PI);

      // Sweep out a profile at angle (in the local coordinate system) and
      // find the 2D best point along that angle.
      double dist = double.PositiveInfinity;
      along = 0.0;
      // Index i of the profile segment maps to along = i - 2 + t: inner face -2..-1, bottom -1..0,
      // outer 0..1, top 1..2, and the second inner segment 2..3. This matches the parameter ranges
      // of AnnulusAt.
      Line[] wirelines = ProfileLines;
      Transform rot = Transform.Rotation(around, Plane.Normal, Plane.Origin);
      for (int i = 0; i < wirelines.Length; i++)
      {
        // Segments that do not exist for this shape are Line.Unset and are skipped. An empty set
        // leaves along = 0 on the outer face.
        if (!wirelines[i].IsValid) continue;
        Line wireline = wirelines[i];
        wireline.Transform(rot);
        double t = wireline.ClosestParameter(point).Clip(0.0, 1.0);
        Point3d project = wireline.PointAt(t);
        double next = project.DistanceTo(point);
        if (next < dist)
        {
          dist = next;
          along = (i - 2) + t;
        }
      }
      return true;
    }

    /// <summary>
    /// Find the furthest parameter and around angle to a point from the tube.
    /// The Z value of the furthest point will equal either zero or the Height, whichever is further away.
    /// The further point may not be directly on the material of the tube.
    /// </summary>
    /// <param name="point">Point to project to tube.</param>
    /// <param name="around">Angle fraction of tube at furthest point.</param>
    /// <param name="along">Along tube value at furthest point.</param>
    /// <returns>True on success, false on failure.</returns>
    public bool FurthestParameters(Point3d point, out double around, out double along)
    {
      // Measure around in 2D.
      Plane.ClosestParameter(point, out double x, out double y);
      if (x == 0.0 && y == 0.0) around = 0.0;
      else around = Maths.Wrap(Math.Atan2(y, x) + Math.PI, 0.0, 2.0 * Math.PI);

      // Get the furthest out along endpoint.
      double d0 = PointAt(around, 0.0).DistanceToSquared(point);
      double d1 = PointAt(around, 1.0).DistanceToSquared(point);
      along = d0 >= d1 ? 0.0 : 1.0;
      return true;
    }

    #endregion

    #region From Surface

    /// <summary>
    /// Axis of the tube, from Z=0 to Z=Height.
    /// </summary>
    public Line Axis => new Line(Plane.Origin, Plane.PointAt(0.0, 0.0, Height));

    /// <summary>
    /// Gets the planar polyline outline in the XZ plane of the tube.
    /// If the tube is shell-like, this is a single line.
    /// If the tube is solid, this runs from the axis around the outside back to the axis.
    /// Otherwise it runs along the inner face, the bottom, the outer face and the top.
    /// </summary>
    public Polyline Profile
    {
      get
      {
        var prof = new Polyline();

        // Foot in XZ plane to the Z=0 circle at angle 0.
        Point3d p00 = Plane.Origin;
        Point3d p10 = Plane.PointAt(Radius1, 0.0, 0.0);
        Point3d p11 = Plane.PointAt(Radius2, 0.0, Height);
        Point3d p01 = Plane.PointAt(0.0, 0.0, Height);
        if (IsShell)
        {
          var line = new Polyline();
          line.Add(p10);
          line.Add(p11);
          return line;
        }
        if (IsSolid)
        {
          // Solid = Ignore the difference inside the solid.
          if (Radius1.Equals(0.0))
          {
            if (Radius2.Equals(0.0))
            {
              // Line
              var line = new Polyline();
              line.Add(p10);
              line.Add(p11);
              return line;
            }
            else
            {
              // Cone
              var line = new Polyline();
              line.Add(p10);
              line.Add(p11);
              line.Add(p01);
              return line;
            }
          }
          else
          {
            if (Radius2.Equals(0.0))
            {
              var line = new Polyline();
              line.Add(p00);
              line.Add(p10);
              line.Add(p11);
              return line;
            }
            else
            {
              var line = new Polyline();
              line.Add(p00);
              line.Add(p10);
              line.Add(p11);
              line.Add(p01);
              return line;
            }

          }
        }

        // For a hollow tube the polyline starts at the inner top point (or inner apex), goes down
        // to the bottom, across, up the outside and back in across the top. A point whose radius
        // is zero is added once.
        if (Radius1Inner > 0.0)
        {
          if (Radius2Inner.Equals(0.0))
          {
            prof.Add(ApexInner);
          }
          else
          {
            prof.Add(Plane.PointAt(Radius2Inner, 0.0, Height));
          }
        }
        if (Radius1 > 0.0)
        {
          prof.Add(Plane.PointAt(Radius1Inner, 0.0, 0.0));
        }
        prof.Add(Plane.PointAt(Radius1, 0.0, 0.0));
        prof.Add(Plane.PointAt(Radius2, 0.0, Height));
        if (Radius2 > 0.0)
        {
          prof.Add(Plane.PointAt(Radius2Inner, 0.0, Height));
        }
        if (Radius2Inner > 0.0)
        {
          if (Radius1Inner.Equals(0.0))
          {
            prof.Add(ApexInner);
          }
        }
        return prof;
      }
    }


    Line[] ProfileLines
    {
      get
      {
        Plane plane = Plane;
        double height = Height;
        Point3d P1(double r) => plane.PointAt(r, 0.0, 0.0);
        Point3d P2(double r) => plane.PointAt(r, 0.0, height);
        // The five slots are fixed so a slot index doubles as the along offset in
        // ClosestParameters. Slot order must not change.
        var lines = new Line[5] { Line.Unset, Line.Unset, Line.Unset, Line.Unset, Line.Unset };

        // The outer side.
        lines[2] = new Line(P1(Radius1), P2(Radius2));
        if (IsShell) return lines;

        // Bottom face.
        if (Radius1 > 0.0) lines[1] = new Line(P1(Radius1Inner), P1(Radius1));

        // Top face.
        if (Radius2 > 0.0) lines[3] = new Line(P2(Radius2), P2(Radius2Inner));

        // Inner side.
        if (Radius1Inner > 0.0)
        {
          if (Radius2Inner.Equals(0.0))
            lines[0] = new Line(ApexInner, P1(Radius1Inner));
          else
            lines[0] = new Line(P2(Radius2Inner), P1(Radius1Inner));

        }

        // Other top face.
        if (Radius2Inner > 0.0)
        {
          if (Radius1Inner.Equals(0.0))
            lines[4] = new Line(P2(Radius2Inner), ApexInner);
        }

        return lines;
      }
    }

    /// <summary>
    /// Create a brep representation of the profile.
    /// The brep may have more faces than de minimis to represent things like the difference between
    /// solid cone and cylinder, as well as quantization around NURBS circle arcs.
    /// </summary>
    /// <returns>Brep corresponding to the same solid as the tube.</returns>
    public Brep ToBrep()
    {
      // Revolve the profile into a 3D volume.
      var direction = Height < 0.0 ? -Plane.ZAxis : Plane.ZAxis;
      // The revolve axis follows the sign of the height so the profile turns in a consistent
      // direction.
      var axis = new Line(Plane.Origin, Plane.Origin + direction);
      // Zero height tubes become flat rings.
      if (Height.Equals(0.0)) return FlatBrep(axis);
      Polyline prof = Profile;
      if (prof is null || prof.Count < 2) return null;
      RevSurface rev = RevSurface.Create(prof, axis);
      if (rev is null) return null;
      Brep result = Brep.CreateFromRevSurface(rev, false, false);
      if (result is null) return null;
      result.Faces.SplitKinkyFaces();
      return result;
    }

    Brep FlatBrep(Line axis)
    {
      double r2 = Math.Max(Radius1, Radius2);
      if (r2 <= 0.0) return null;
      // A shell keeps its radial span between the two radii. Otherwise the span starts at the
      // smaller inner radius.
      double r1 = IsShell ? Math.Min(Radius1, Radius2) : Math.Min(Radius1Inner, Radius2Inner);
      // Equal radii would revolve a zero-length line, so there is no brep.
      if (r1.Equals(r2)) return null;
      var rev = RevSurface.Create(new Line(Plane.PointAt(r1, 0, 0), Plane.PointAt(r2, 0, 0)), axis);
      if (rev is null) return null;
      return Brep.CreateFromRevSurface(rev, false, false);
    }

    /// <summary>
    /// Triangulates the tube with the specific numbers of segments around, along, and capping.
    /// </summary>
    /// <param name="around">Number of segments around the circles. Minimum 3.</param>
    /// <param name="along">Number of segments along the tube. Minimum 1.</param>
    /// <param name="cap">Number of segments capping the Z=0 and Z=Height faces. Minimum 1.</param>
    /// <returns>A mesh of the surface.</returns>
    public Mesh ToMesh(int around = 30, int along = 1, int cap = 1)
    {
      var mesh = new Mesh();
      // The order of appending mesh faces is meaningful mesh normals.
      AppendOuterFace(mesh, around, along);
      if (IsShell)
      {
        mesh.Normals.ComputeNormals();
        return mesh;
      }

      // The solid closed surface caps off the axis.
      AppendBottomCap(mesh, around, cap);
      AppendTopCap(mesh, around, cap);
      if (IsSolid)
      {
        mesh.Normals.ComputeNormals();
        return mesh;
      }

      // The closed boundary hollows out the axis.
      AppendInnerFace(mesh, around, along);
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    void AppendOuterFace(Mesh mesh, int around, int along)
    {
      // Append the outer face annulus.
      AppendAnnulus(mesh, Edge(false, true), Edge(true, true), around, along);
    }

    void AppendInnerFace(Mesh mesh, int around, int along)
    {
      if (IsSolid) return;

      // If either end radius is zero, create an annulus with one Plane as a point.
      if (Radius1Inner.Equals(0.0))
      {
        // The apex comes first so the fan starts at the pointlike end, which keeps the triangles
        // correctly oriented.
        Point3d apex = ApexInner;
        // The count along the inner cone is scaled by the distance to the apex over the height, so
        // a deep apex gets proportionally more bands. At least one band is kept. Example: height
        // 10 with the apex 25 from the top gives round(2.5) = 2.
        along = (int)Math.Round(Plane.PointAt(0.0, 0.0, Height).DistanceTo(apex) / Math.Abs(Height));
        along = Math.Max(along, 1);
        AppendAnnulus(mesh, apex, Edge(false, false), around, along);
        return;
      }
      if (Radius2Inner.Equals(0.0))
      {
        Point3d apex = ApexInner;
        // Same scaling as above, measured from the bottom center when the upper inner radius
        // collapses.
        along = (int)Math.Round(Plane.Origin.DistanceTo(apex) / Math.Abs(Height));
        along = Math.Max(along, 1);
        AppendAnnulus(mesh, Edge(true, false), apex, around, along);
        return;
      }

      // Default: join the inner two asymetric radii with a differently-sized tube in the opposite direction.
      AppendAnnulus(mesh, Edge(true, false), Edge(false, false), around, along);
    }

    void AppendBottomCap(Mesh mesh, int around, int cap)
    {
      // Outer circle first and inner second, so the bottom cap winds opposite to the top cap and
      // faces away from the tube.
      AppendAnnulus(mesh, Edge(true, true), Edge(true, false), around, cap);
    }

    void AppendTopCap(Mesh mesh, int around, int cap)
    {
      AppendAnnulus(mesh, Edge(false, false), Edge(false, true), around, cap);
    }

    void AppendAnnulus(Mesh mesh, Circle c0, Point3d p1, int around, int between)
    {
      Plane plane1 = c0.Plane;
      plane1.Origin = p1;
      AppendAnnulus(mesh, c0, new Circle(plane1, 0.0), around, between);
    }

    void AppendAnnulus(Mesh mesh, Point3d p0, Circle c1, int around, int between)
    {
      Plane plane0 = c1.Plane;
      plane0.Origin = p0;
      AppendAnnulus(mesh, new Circle(plane0, 0.0), c1, around, between);
    }

    /// <summary>
    /// Builds a ring of quads between two coaxial circles, or a fan of triangles where one circle
    /// is pointlike. Vertices are stored spoke by spoke: per angle, the c0 point (if not
    /// pointlike), the between-1 interior points, then the c1 point (if not pointlike). A pointlike
    /// c0 puts its single center vertex first, a pointlike c1 puts its center last. Face winding
    /// follows c0 to c1, so callers choose the argument order to orient the normals.
    /// </summary>
    void AppendAnnulus(Mesh mesh, Circle c0, Circle c1, int around, int between)
    {
      // Preserve the mesh topology if there are apexes present.
      bool c0Pointlike = c0.Radius < 1.0 / (1L << 32);
      bool c1Pointlike = c1.Radius < 1.0 / (1L << 32);

      // Create vertices.
      var vertices = new List<Point3d>(around * (between + 1));
      if (c0Pointlike) vertices.Add(c0.Center);
      for (int i = 0; i < around; i++)
      {
        double φ = (2.0 * Math.PI * i) / around;
        if (!c0Pointlike) vertices.Add(c0.PointAt(φ));
        for (int j = 1; j < between; j++)
        {
          Point3d p0 = c0.PointAt(φ);
          Point3d p1 = c1.PointAt(φ);
          double τ = ((double)j) / between;
          vertices.Add((1 - τ) * p0 + τ * p1);
        }
        if (!c1Pointlike) vertices.Add(c1.PointAt(φ));
      }
      if (c1Pointlike) vertices.Add(c1.Center);

      // Define faces.
      // The "spoke" is a set of vertices from the core axis of a cylinder (pointlike or circular) moving to its tube at the same angle.
      int first = mesh.Vertices.Count;
      var faces = new List<MeshFace>(around * between);
      int a0 = c0Pointlike ? 0 : 1;
      // Vertices per spoke. Example: between = 3 with c0 pointlike and c1 not gives 2 + 0 + 1 = 3
      // vertices per angle, plus the leading center vertex.
      int spokeCount = (between - 1) + (c0Pointlike ? 0 : 1) + (c1Pointlike ? 0 : 1);
      // The offset of 1 skips the shared center vertex, which sits at index 0 when c0 is
      // pointlike.
      int SpokeBase(int a) => (c0Pointlike ? 1 : 0) + a * spokeCount;
      int apex0 = c0Pointlike ? 0 : -1;
      int apex1 = c1Pointlike ? vertices.Count - 1 : -1;
      for (int i = 0; i < around; i++)
      {
        // Wraps the last segment back to the first spoke, so the ring closes without duplicated
        // seam vertices.
        int i1 = (i + 1) % around;
        // Grid of quads on this segment of the mantle.
        for (int j = 0; j < between; j++)
        {
          // With c0 pointlike, the first band is a triangle from the apex to two adjacent spokes
          // rather than a quad.
          if (j == 0 && c0Pointlike)
          {
            // Pie slice.
            int p00 = apex0;
            int p01 = SpokeBase(i);
            int p11 = SpokeBase(i1);
            faces.Add(new MeshFace(first + p00, first + p01, first + p11));
          }
          else if (j == between - 1 && c1Pointlike)
          {
            // Pie slice.
            int p00 = SpokeBase(i) + (j - (c0Pointlike ? 0 : 0) + a0 - 1);
            int p10 = SpokeBase(i1) + (j + a0 - 1);
            int p11 = apex1;
            faces.Add(new MeshFace(first + p00, first + p11, first + p10));
          }
          else
          {
            // Typical quad.
            int p00 = SpokeBase(i) + (j + a0 - 1);
            int p01 = p00 + 1;
            int p10 = SpokeBase(i1) + (j + a0 - 1);
            int p11 = p10 + 1;
            faces.Add(new MeshFace(first + p00, first + p01, first + p11, first + p10));
          }
        }
      }

      // Write to mesh.
      mesh.Vertices.AddVertices(vertices);
      mesh.Faces.AddFaces(faces);
    }

    #endregion

    #region Preview Wires

    /// <summary>
    /// Produces preview wires of a tube.
    /// </summary>
    /// <param name="aroundWires">Wire outline of top and bottom annulus, as well as the axis cap if it exists.</param>
    /// <param name="alongWires">Wire outline of tube profile.</param>
    /// <returns>An array of curves representing the wireframe of the tube.</returns>
    public Curve[] ToWireframe(bool aroundWires, bool alongWires)
    {
      var wires = new List<Curve>(5);

      if (aroundWires)
      {
        bool flat = Height.Equals(0.0);
        // On a zero height tube both edges lie in one plane, so the second circle is drawn only if
        // its radius differs from the first.
        bool Twice(double r1, double r2)
        {
          return !flat || !r1.Equals(r2);
        }

        if (Radius1 > 0.0)
        {
          wires.Add(new ArcCurve(Edge(lower: true, outer: true)));
        }
        if (Radius2 > 0.0 && Twice(Radius1, Radius2))
        {
          wires.Add(new ArcCurve(Edge(lower: false, outer: true)));
        }

        if (!IsShell)
        {
          if (Radius1Inner > 0.0)
          {
            wires.Add(new ArcCurve(Edge(lower: true, outer: false)));
          }
          if (Radius2Inner > 0.0 && Twice(Radius1Inner, Radius2Inner))
          {
            wires.Add(new ArcCurve(Edge(lower: false, outer: false)));
          }
        }
      }

      if (alongWires)
      {
        wires.Add(new PolylineCurve(Profile));
      }

      return wires.ToArray();
    }

    #endregion

    #region Offset

    /// <summary>
    /// Offset the tube in its normal direction.
    /// </summary>
    /// <param name="amount">Distance, not necessarily with a direction.</param>
    /// <param name="solid">Prefer tubular (if shell) or solid (if tube) results instead of unchanged results?</param>
    /// <param name="result">Output tube.</param>
    /// <returns>True on success, false on failure.</returns>
    public bool Offset(double amount, bool solid, out Tube? result)
    {
      result = null;
      // Fail if the result would have no surface left.
      if (Wall > 0.0 && amount < 0.0)
      {
        // Example: height 4 with amount -2 gives 4 <= 4, so the tube disappears.
        if (Height <= -2.0 * amount) return true;
        if (PerpendicularWall <= -2.0 * amount) return true;
      }

      result = this;
      if (amount.Equals(0.0)) return true; // no-op.
      if (IsShell)
      {
        if (solid) return OffsetShell_Solid(amount, out result);
        else return OffsetShell_Open(amount, out result);
      }
      else if (IsSolid) return OffsetSolid(amount, out result);
      else return OffsetTrunc(amount, out result);
    }

    Line OffsetOuterLineSection(double amount, double lower, double upper)
    {
      // Select the outer segment of the outside facing line.
      Line line = new Line(Radius1, 0, 0, Radius2, 0, Height);

      // Offset directly along the normal to that line segment.
      var dir = new Vector3d(Height, 0.0, Radius1 - Radius2);
      dir.Unitize();
      dir *= amount;
      line.From += dir;
      line.To += dir;

      // Passing NaN for the bounds keeps the offset line's own endpoints. Otherwise it is re-cut
      // at the elevations lower and upper, which extends or shortens it along its slope.
      if (!double.IsNaN(lower))
      {
        Point3d p1 = HorizontalX(line, lower);
        Point3d p2 = HorizontalX(line, upper);
        line = new Line(p1, p2);
      }

      // Early out for no-point case (negative width end).
      if (line.FromX <= 0.0 && line.ToX <= 0.0) return Line.Unset;
      // Early out for all-visible case (positive width end).
      if (line.FromX >= 0.0 && line.ToX >= 0.0) return line;

      // Intersect the Y=0 axis to get a new endpoint.
      Intersection.LinePlane(line, Plane.WorldYZ, out double t);
      Point3d axisPoint = line.PointAt(t);
      axisPoint.X = Math.Max(axisPoint.X, 0);
      if (line.FromX < 0.0)
        return new Line(axisPoint, line.To);
      else
        return new Line(line.From, axisPoint);
    }

    Line OffsetInnerLineSection(double amount, double lower, double upper)
    {
      // Select the inner facing line.
      double m = EffectiveWall;
      // Uses the effective wall, so the inner line never sits at a negative radius from walls
      // larger than the radii.
      Line line = new Line(Radius1 - m, 0, 0, Radius2 - m, 0, Height);

      // Offset directly along the normal to that line segment.
      var dir = new Vector3d(Height, 0.0, Radius1 - Radius2);
      dir.Unitize();
      // Negated so a positive amount moves the inner face inward, away from the material, like the
      // outer face.
      dir *= -amount;
      line.From += dir;
      line.To += dir;

      if (!double.IsNaN(lower))
      {
        Point3d p1 = HorizontalX(line, lower);
        Point3d p2 = HorizontalX(line, upper);
        line = new Line(p1, p2);
      }

      // Early out for no-point case (negative width end).
      if (line.FromX <= 0.0 && line.ToX <= 0.0) return Line.Unset;
      // Early out for all-visible case (positive width end).
      if (line.FromX >= 0.0 && line.ToX >= 0.0) return line;

      // Intersect the Y=0 axis to get a new endpoint.
      Intersection.LinePlane(line, Plane.WorldYZ, out double t);
      Point3d axisPoint = line.PointAt(t);
      axisPoint.X = Math.Max(axisPoint.X, 0);
      if (line.FromX < 0.0)
        return new Line(axisPoint, line.To);
      else
        return new Line(line.From, axisPoint);
    }

    Point3d HorizontalX(Line line, double z)
    {
      // Intersects the infinite horizontal line at z with the extended profile line and forces the
      // exact z afterwards.
      Line cutline = new Line(0, 0, z, 1.0, 0.0, z);
      Intersection.LineLine(cutline, line, out double ta, out _);
      Point3d pt = cutline.PointAt(ta);
      pt.Z = z;
      return pt;
    }

    bool OffsetShell_Open(double amount, out Tube? result)
    {
      result = null;

      // Simply offset the projected line
      Line new_section = OffsetOuterLineSection(amount, double.NaN, double.NaN);
      if (!new_section.IsValid) return true;
      Plane plane = Plane;
      plane.Origin += plane.Normal * new_section.FromZ;
      double dz = new_section.ToZ - new_section.FromZ;
      double r1 = new_section.FromX;
      double r2 = new_section.ToX;
      // A shell may end up with a negative dz if the offset flips the line. The origin moves to
      // the offset start elevation.
      result = new Tube(plane, dz, r1, r2, 0.0);
      return true;
    }

    bool OffsetShell_Solid(double amount, out Tube? result)
    {
      result = null;
      // For cylinders only.
      if (IsTapered) return false;

      // Convert open tube to radial face.
      if (amount < 0.0)
      {
        // Offsetting inward by more than the radius fills the whole cylinder, so the result
        // becomes a solid.
        if (amount < -Radius1)
        {
          result = new Tube(Plane, Height, Radius1, Radius2, double.PositiveInfinity);
        }
        else
        {
          result = new Tube(Plane, Height, Radius1, Radius2, -amount);
        }
      }
      else
      {
        // An outward offset keeps the original surface as the inner face, so the wall equals the
        // amount.
        result = new Tube(Plane, Height, Radius1 + amount, Radius2 + amount, amount);
      }

      return true;
    }

    bool OffsetSolid(double amount, out Tube? result)
    {
      result = null;
      // This might remove the conical inner volume!

      Line section = OffsetOuterLineSection(amount, -amount, Height + amount);
      if (!section.IsValid) return true;

      Point3d endPt0 = section.From;
      Point3d endPt1 = section.To;

      if (endPt0.X < 0.0) endPt0 = section.From;
      if (endPt1.X < 0.0) endPt1 = section.To;
      Plane plane = Plane;
      plane.Origin += plane.Normal * endPt0.Z;
      double height = endPt1.Z - endPt0.Z;
      double r1 = Math.Max(0.0, endPt0.X);
      double r2 = Math.Max(0.0, endPt1.X);
      result = new Tube(plane, height, r1, r2, double.PositiveInfinity);

      return true;
    }

    bool OffsetTrunc(double amount, out Tube? result)
    {
      result = null;
      // This might remove the outer volume!

      // Outer offset surface.
      Line section = OffsetOuterLineSection(amount, -amount, Height + amount);
      if (!section.IsValid) return true;
      Point3d endPt0 = section.From;
      Point3d endPt1 = section.To;

      // Inner offset surface.
      var wall = double.PositiveInfinity;
      var section2 = OffsetInnerLineSection(amount, -amount, Height + amount);
      if (section2.IsValid)
      {
        Point3d inPt0 = HorizontalX(section2, -amount);
        Point3d inPt1 = HorizontalX(section2, Height + amount);
        if (inPt0.X < 0.0) inPt0 = section2.From;
        if (inPt1.X < 0.0) inPt1 = section2.To;
        // The wall is taken only where the inner and outer cuts share an elevation. The exact
        // comparison works because both come from HorizontalX, which sets Z exactly. If neither
        // matches, the result stays solid.
        if (inPt0.Z == endPt0.Z) wall = Math.Min(wall, endPt0.X - inPt0.X);
        if (inPt1.Z == endPt1.Z) wall = Math.Min(wall, endPt1.X - inPt1.X);
      }

      Plane plane = Plane;
      plane.Origin += plane.Normal * endPt0.Z;
      double height = endPt1.Z - endPt0.Z;
      double r1 = Math.Max(0.0, endPt0.X);
      double r2 = Math.Max(0.0, endPt1.X);
      result = new Tube(plane, height, r1, r2, wall);

      return true;
    }

    /// <summary>
    /// Offset the tube in its normal direction.
    /// </summary>
    /// <param name="amount">Distance, not necessarily with a direction.</param>
    /// <param name="solid">Prefer tubular (if shell) or solid (if tube) results instead of unchanged results?</param>
    /// <param name="style">Corner style. <see cref="SurfaceOffsetStyle.Segment"/> and
    /// <see cref="SurfaceOffsetStyle.Loose"/> are not supported.</param>
    /// <param name="result">Output brep.</param>
    /// <returns>True on success, false on failure.</returns>
    public bool Offset(double amount, bool solid, SurfaceOffsetStyle style, out Brep result)
    {
      result = null;
      // Early out on inevitable failures.
      switch (style)
      {
        case SurfaceOffsetStyle.Segment: return false;
        case SurfaceOffsetStyle.Loose: return false;
      }

      // Shell offset
      if (IsShell)
      {
        // The shell's own offset tube is the second surface. Capping joins it to this shell into a
        // closed solid.
        bool success = Offset(amount, false, out Tube? second);
        if (solid)
        {
          // Join results to a solid by filling in the ends.
          if (!success) return false;
          // A null second tube means the offset consumed everything, so the result falls back to
          // the solid version of this tube.
          if (second is null)
          {
            // Two circular caps joined.
            var tube = WithWall(double.PositiveInfinity);
            result = tube.ToBrep();
            return !(result is null);
          }

          // Create faces to close off the outer and inner ends.
          var s = (Tube)second;
          var joinees = new List<Brep> { ToBrep(), s.ToBrep() };

          var ring0 = new Circle(Plane, Radius1);
          var ring1 = new Circle(Plane.Move(Height), Radius2);
          var outer0 = new Circle(s.Plane, s.Radius1);
          var outer1 = new Circle(s.Plane.Move(s.Height), s.Radius2);

          // Cap the inner ends.
          if (Radius1 > 0 && s.Radius1 > 0)
          {
            var cap = new LineCurve(new Line(ring0.PointAt(0), outer0.PointAt(0)));
            var cap2 = RevSurface.Create(cap, new Line(Plane.Origin, Plane.Normal));
            joinees.Add(cap2.ToBrep());
          }
          else if (Radius1 > 0)
          {
            // Flat cap.
            joinees.AddRange(Brep.CreatePlanarBreps(new ArcCurve(ring0), 1e-8));
          }
          else if (s.Radius1 > 0)
          {
            // Flat cap.
            joinees.AddRange(Brep.CreatePlanarBreps(new ArcCurve(outer0), 1e-8));
          }

          // Cap the outer ends.
          if (Radius2 > 0 && s.Radius2 > 0)
          {
            var cap = new LineCurve(new Line(ring1.PointAt(0), outer1.PointAt(0)));
            var cap2 = RevSurface.Create(cap, new Line(Plane.Origin, Plane.Normal));
            joinees.Add(cap2.ToBrep());
          }
          else if (Radius2 > 0)
          {
            // Flat cap.
            joinees.AddRange(Brep.CreatePlanarBreps(new ArcCurve(ring1), 1e-8));
          }
          else if (s.Radius2 > 0)
          {
            // Flat cap.
            joinees.AddRange(Brep.CreatePlanarBreps(new ArcCurve(outer1), 1e-8));
          }

          // Join everything.
          Brep[] joined = Brep.JoinBreps(joinees, 1e-8);
          if (joined.IsNullOrEmpty()) return false;
          result = joined[0];
          // Anything other than a single joined brep counts as failure, though the first piece is
          // still returned.
          return joined.Length == 1;
        }
        else
        {
          if (second is null) return true; // nothing to do

          // Convert to a 3D solid shell.
          result = ((Tube)second).ToBrep();
          return !(result is null);
        }
      }

      // Square up the plane.
      Tube square = WithPlane(Plane.WorldXY);

      // Work in 2D. Project to XZ plane and offset within the plane. Then revolve up the resulting 2D curve.
      Curve curve2d = new PolylineCurve(square.Profile);
      Point3d pt0 = square.PointAt(0.0, 0.5);
      Vector3d normalAtPt0 = square.NormalAt(0.0, 0.5);

      // Offset the 2D object. Try an advanced corner style if the style is not simple Miter.
      CurveOffsetCornerStyle corners = CurveOffsetCornerStyle.Sharp;
      switch (style)
      {
        // chamfer
        case SurfaceOffsetStyle.Chamfer:
          corners = CurveOffsetCornerStyle.Chamfer;
          break;
        // fillet
        case SurfaceOffsetStyle.Fillet:
          corners = CurveOffsetCornerStyle.Round;
          break;
      }
      // A point just off the outer face tells the curve offset which side is outward.
      var resulting = curve2d.Offset(pt0 + normalAtPt0, Vector3d.YAxis, amount, 1e-8, corners);
      if (resulting.IsNullOrEmpty()) return true;
      // More than one offset curve cannot be revolved into one brep.
      if (resulting.Length > 1) return false;
      curve2d = resulting[0];

      // This result may be non-planar, or only partially valid. Trim it down to the simplest
      // revolvable form if the result is non-planar.
      var cut_ts = Intersection.CurvePlane(curve2d, Plane.WorldYZ, 1e-6);
      if (!(cut_ts is null) && cut_ts.Count > 0)
      {
        var cutpoints = new double[cut_ts.Count];
        for (int i = 0; i < cut_ts.Count; i++) cutpoints[i] = cut_ts[i].ParameterA;

        Curve[] splinters = curve2d.Split(cutpoints);
        curve2d = null;
        foreach (Curve splinter in splinters)
        {
          if (splinter.PointAtNormalizedLength(0.5).X > 0)
          {
            curve2d = splinter;
            break;
          }
        }

        if (curve2d is null) return false; // Nothing to revolve.
      }

      // Offset and revolve.
      RevSurface rev = RevSurface.Create(curve2d, new Line(square.Plane.Origin, square.Plane.Normal));
      result = rev.ToBrep();
      result.Faces.SplitKinkyFaces(0.001, true);
      result.Faces.SplitFacesAtTangents();

      // Move the result back to where the tube was.
      result.Transform(Transform.PlaneToPlane(square.Plane, Plane));

      return true;
    }

    #endregion

    #region Equality

    /// <summary>
    /// Gets a representative hash code for this tube, used in equality testing.
    /// </summary>
    /// <returns>Hash code.</returns>
    public override int GetHashCode()
    {
      // Weighted sum so that swapping radii or height changes the hash. Equal tubes always hash
      // equally, since equality compares these exact fields.
      double overall = 0.1 * Radius1 + 0.23 * Radius2 + 0.87 * Height;
      return Plane.GetHashCode() ^ overall.GetHashCode() ^ Wall.GetHashCode();
    }
    /// <summary>
    /// Determines equality of this object to another unknown one.
    /// </summary>
    /// <param name="obj">Other object to test.</param>
    /// <returns>Equality test.</returns>
    public override bool Equals(object obj)
    {
      if (!(obj is Tube)) return false;
      var other = (Tube)obj;
      return this.Equals(other);
    }
    /// <summary>
    /// Determines equality of this tube to another.
    /// </summary>
    /// <param name="other">Other tube to test.</param>
    /// <returns>Equality test.</returns>
    public bool Equals(Tube other)
    {
      if (!Plane.Equals(other.Plane)) return false;
      if (!Radius1.Equals(other.Radius1)) return false;
      if (!Radius2.Equals(other.Radius2)) return false;
      if (!Height.Equals(other.Height)) return false;
      return Wall.Equals(other.Wall);
    }
    /// <summary>
    /// Orders tubes by their area.
    /// </summary>
    public int CompareTo(Tube other)
    {
      // Ordering by area makes different tubes with equal area compare as equal, unlike Equals.
      return this.Area.CompareTo(other.Area);
    }

    #endregion
  }
}
