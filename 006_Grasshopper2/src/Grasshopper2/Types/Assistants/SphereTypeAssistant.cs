/*
 * Adapts Rhino spheres to the TypeAssistant contract: equality, ordering, text, parsing,
 * persistence, measurement, transformation, drawing and interactive picking. Parse binds two
 * required arguments, a centre or plane and a size, and applies them to the existing sphere or to
 * a unit sphere on WorldXY. Transform keeps the sphere type when the transformation preserves
 * roundness and falls back to a NURBS surface otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using GrasshopperIO;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Grasshopper2.Types.Assistants
{
  public sealed class SphereTypeAssistant : TypeAssistant<Sphere>
  {
    public override UI.Icon.IIcon Icon { get; } = UI.Icon.StandardIcons.Parameters.Sphere;

    public SphereTypeAssistant()
      : base("sphere")
    {
    }

    /// <summary>
    /// Exact comparison: the radii must be exactly equal and the equatorial planes must be equal.
    /// </summary>
    public override bool Same(Sphere a, Sphere b)
    {
      if (a.Radius.Equals(b.Radius))
        return a.EquatorialPlane.Equals(b.EquatorialPlane);
      return false;
    }

    public override int Sort(Sphere a, Sphere b)
    {
      return a.Radius.CompareTo(b.Radius);
    }

    public override Text Text(Sphere instance)
    {
      var bbox = instance.BoundingBox;
      return Prose.Text.Create(
        "surface area:", instance.Area(),
        " min:", bbox.Min, 
        " max:", bbox.Max, 
        " n: ", 1);
    }

    public override Sphere Copy(Sphere instance)
    {
      return instance;
    }

    public override bool Write(IWriter writer, Name location, Sphere instance)
    {
      writer.Sphere(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out Sphere instance)
    {
      if (reader.HasItem(location))
      {
        instance = reader.Sphere(location);
        return true;
      }

      instance = default;
      return false;
    }

    public override bool Test(Sphere instance, out string invalidReason)
    {
      var invalid = new UI.Sentence();
      Validity.Describe(invalid, instance);
      invalidReason = invalid;
      return invalid.Count == 0;
    }

    public override string DescribePrimary(Pear<Sphere> pear)
    {
      return Format(pear.Item);
    }

    public override string DescribeSecondary(Pear<Sphere> pear)
    {
      if (pear.Meta.HasReferenceId())
        return "referenced";

      if (!pear.Item.IsValid)
        return "invalid";

      return null;
    }

    public override string Format(Sphere instance)
    {
      string x = FormatMin.Format(instance.Center.X);
      string y = FormatMin.Format(instance.Center.Y);
      string z = FormatMin.Format(instance.Center.Z);

      // The Z coordinate is left out when its magnitude is below 1e-16, giving "centre:(x, y)
      // radius:r".
      if (Math.Abs(instance.Center.Z) < 1e-16)
        return "centre:(" + x + ", " + y + ") radius:" + FormatMid.Format(instance.Radius);
      return "centre:(" + x + ", " + y + ", " + z + ") radius:" + FormatMid.Format(instance.Radius);
    }

    private static readonly ArgumentSyntax[] _syntax =
    {
      ArgumentSyntax.Required("sphere centre",
          "c", "centre", "center", "p", "pt", "pl", "point", "plane", "eq", "equator"),

      ArgumentSyntax.Required("sphere size",
          "r", "radius", "d", "diameter", "a", "area", "v", "volume"),
    };

    /// <summary>
    /// On any interpretation failure, the failed result is returned carrying the sphere as it
    /// stands at that point, so a bad size still keeps a successfully parsed centre.
    /// </summary>
    public override Result<Sphere> Parse(string constructor, string text, Pear<Sphere> existing)
    {
      var val = existing?.Item ?? new Sphere(Plane.WorldXY, 1.0);

      var frags = Fragments.Create(text, Fragmentation.Default).Reduced.InnerContent;
      if (!Interpret.Bind<Sphere>(frags, _syntax, out var args, out var fail))
        return fail;

      var center = Interpret.Frame(args[0].Value, val.EquatorialPlane);
      if (!center.Success)
        return center.WithValue(val);
      val.EquatorialPlane = center.Value;

      var numb = Interpret.Number(args[1].Value);
      if (!numb.Success)
        return numb.WithValue(val);
      double size = numb.Value;

      // The size converts to a radius by its keyword. Diameter is halved. Area uses r =
      // sqrt(a/4π), so a = 4π gives r = 1. Volume uses r = cbrt(3v/4π), so v = 4π/3 gives r = 1.
      if (args[1].Matches("d", "diameter"))
        size *= 0.5;
      else if (args[1].Matches("a", "area"))
        size = Math.Sqrt(size / (RhinoMath.TwoPI * 2.0));
      else if (args[1].Matches("v", "volume"))
        size = Maths.Cbrt(3.0 * size / (RhinoMath.TwoPI * 2.0));

      val.Radius = size;

      return Result<Sphere>.Succeed(val, text);
    }

    public override bool Area(Sphere instance, out double area)
    {
      area = instance.Area();
      return true;
    }

    public override bool Volume(Sphere instance, out double volume)
    {
      volume = instance.Volume();
      return true;
    }

    public override BoundingBox BoundingBox(Sphere instance)
    {
      return instance.BoundingBox;
    }

    /// <summary>
    /// Measured on a NURBS copy, because a transformation may no longer leave the result spherical.
    /// </summary>
    public override BoundingBox TransformBox(Sphere instance, Transform transformation)
    {
      return instance.ToNurbsSurface().GetBoundingBox(transformation);
    }

    public override bool ClosestPoint(Sphere instance, Point3d locus, out Point3d site)
    {
      site = instance.ClosestPoint(locus);
      return site.IsValid;
    }

    /// <summary>
    /// The site lies on the ray from the locus through the centre. When the locus is at the centre
    /// the vector cannot be unitized, so the equatorial Z axis is used, giving the north pole.
    /// </summary>
    public override bool FurthestPoint(Sphere instance, Point3d locus, out Point3d site)
    {
      var vec = instance.Center - locus;
      if (!vec.Unitize())
        vec = instance.EquatorialPlane.ZAxis;

      site = instance.Center + (vec * instance.Radius);
      return site.IsValid;
    }

    /// <summary>
    /// Six sample points, the two poles and four equator points a quarter turn apart, are
    /// transformed with the plane. Their distances to the new origin test whether the result is
    /// still a sphere.
    /// </summary>
    public override object Transform(Sphere instance, Transform matrix)
    {
      var plane = instance.EquatorialPlane;
      var locus = new Point3d[6]
        {
          instance.SouthPole,
          instance.NorthPole,
          instance.PointAt(0,0),
          instance.PointAt(Math.PI * 0.5,0),
          instance.PointAt(Math.PI,0),
          instance.PointAt(Math.PI * 1.5,0)
        };

      plane.Transform(matrix);
      locus = matrix.TransformList(locus);

      var min = new Maths.MinimumSearch<double>();
      var max = new Maths.MaximumSearch<double>();
      foreach (var pt in locus)
      {
        var d = pt.DistanceTo(plane.Origin);
        min.Consider(d, d);
        max.Consider(d, d);
      }

      // Distances within 0.01% of the smallest keep a sphere: a uniform scale by 2 turns every
      // distance 1 into 2. A scale of (2, 1, 1) gives distances 1 and 2, so a transformed NURBS
      // surface with orientation restored is returned.
      if (Math.Abs(min.Instance - max.Instance) < 0.0001 * min.Instance)
        return new Sphere(plane, min.Instance);

      var surf = instance.ToNurbsSurface();
      surf.Transform(matrix);
      return SurfaceTypeAssistant.RestoreOrientation(surf, matrix);
    }

    public override object Deform(Sphere instance, SpaceMorph morph)
    {
      var surface = instance.ToNurbsSurface();
      return morph.Morph(surface) ? surface : null;
    }

    public override IEnumerable<GeometryBase> ToGeometry(Pear<Sphere> pear)
    {
      if (pear.Item.IsValid)
        yield return pear.Item.ToRevSurface();
    }

    public override void Draw(Pear<Sphere> pear, DisplayBag bag)
    {
      bag.AddSphere(pear);
    }

    /// <summary>
    /// The user is prompted for a sphere in radius mode. Any metadata from the existing pear is
    /// carried onto the new one.
    /// </summary>
    public override bool Pick(Pear<Sphere> existing, out Pear<Sphere> pear)
    {
      var getter = new GetSphere() { InDiameterMode = false };
      if (getter.Get(out var orb) == Result.Success)
      {
        pear = Pear<Sphere>.Create(orb, Pear.TryMeta(existing));
        return true;
      }

      pear = null;
      return false;
    }
  }
}
