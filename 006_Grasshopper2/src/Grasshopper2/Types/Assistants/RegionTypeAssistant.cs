/*
 * Adapts the immutable Region shape to the generic type-assistant contract. It covers ordering,
 * text and descriptions, validity, storage, relinking to Rhino document objects, measurements,
 * nearest and furthest points, transforms, conversion to Breps and drawing. Most members work from
 * the region's outer and inner loop counts, lengths and areas, so holes add to the boundary length
 * but reduce the area. Link does not rebuild a Region: it yields a Curve pear cut from the
 * referenced object's geometry, using a stored index to pick a segment or an edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using static Grasshopper2.Prose;

namespace Grasshopper2.Types.Assistants
{
  public sealed class RegionTypeAssistant : Assistant.TypeAssistant<Types.Shapes.Region>
  {
    public override UI.Icon.IIcon Icon { get; } = StandardIcons.Parameters.Region;

    public RegionTypeAssistant() : base("region")
    { }

    /// <summary>
    /// Orders regions by outer loop count, then by hole count, then by total boundary length
    /// through Length. For example, two single-loop regions without holes and with boundary lengths
    /// 10 and 12 sort the shorter one first.
    /// </summary>
    public override int Sort(Types.Shapes.Region a, Types.Shapes.Region b)
    {
      if(ReferenceEquals(a, b)) return 0;
      int c = a.OuterCount.CompareTo(b.OuterCount);
      if(c != 0) return c;
      c = a.InnerCount.CompareTo(b.InnerCount);
      if(c != 0) return c;

      if(Length(a, out double alength) && Length(b, out double blength))
        return alength.CompareTo(blength);

      return 0;
    }

    public override Text Text(Types.Shapes.Region instance) =>
      Prose.Text.Create("region count:", instance.OuterCount,
                  " holes:", instance.InnerCount,
                  " length:", instance.OuterLength + instance.InnerLength,
                  " area:", instance.OuterArea - instance.InnerArea);

    public override Types.Shapes.Region Copy(Types.Shapes.Region instance) => instance;//Types.Shapes.Region is an immutable object

    /// <summary>
    /// Looks the stored reference id up in the document. A missing object, or a geometry type and
    /// index combination that no branch accepts, returns Failed and hands back the input pear
    /// unchanged.
    /// </summary>
    public override LinkResult Link(Pear<Types.Shapes.Region> existing, out IPear relinked, RhinoDoc document)
    {
      if(existing.Meta.HasReferenceId(out Guid id))
      {
        RhinoObject obj = document.Objects.FindId(id);
        if(obj is null)
        {
          relinked = existing;
          return LinkResult.Failed;
        }

        // Metadata is rebuilt from the object's user strings before any branch runs, so every
        // relinked pear carries it.
        MetaData meta = RelinkMetaDataFromUserStrings(existing.Meta, obj.Attributes, true);

        if(obj.Geometry is Curve curve)
        {
          // On a curve object, a stored index selects one segment, and Clip keeps it in range:
          // index 7 on a five-segment curve picks segment 4. Without an index, the whole curve is
          // duplicated.
          if(existing.Meta.TryGet(StandardNames.Rhino.Index, out int segment))
          {
            Curve[] sc = curve.DuplicateSegments();
            Curve piece = sc[segment.Clip(0, sc.Length - 1)];
            relinked = Garden.Pear<Curve>(piece, meta);
          }
          else
            relinked = Garden.Pear<Curve>(curve.DuplicateCurve(), meta);

          return LinkResult.Relinked;
        }
        // For a Brep, an out-of-range index makes this test fail, so the call falls through the
        // later checks to Failed rather than throwing.
        if(obj.Geometry is Brep brep && existing.Meta.TryGet(StandardNames.Rhino.Index, out int index) && index >= 0 && index < brep.Edges.Count)
        {
          relinked = Garden.Pear<Curve>(brep.Edges[index].DuplicateCurve(), meta);
          return LinkResult.Relinked;
        }
        // Extrusions and surfaces are converted to a Brep first, so the same edge index numbering
        // applies to them.
        if(obj.Geometry is Extrusion extrusion && existing.Meta.TryGet(StandardNames.Rhino.Index, out index))
        {
          brep = extrusion.ToBrep();
          if(index >= 0 && index < brep.Edges.Count)
          {
            relinked = Garden.Pear<Curve>(brep.Edges[index].DuplicateCurve(), meta);
            return LinkResult.Relinked;
          }
        }
        if(obj.Geometry is Surface surface && existing.Meta.TryGet(StandardNames.Rhino.Index, out index))
        {
          brep = surface.ToBrep();
          if(index >= 0 && index < brep.Edges.Count)
          {
            relinked = Garden.Pear<Curve>(brep.Edges[index].DuplicateCurve(), meta);
            return LinkResult.Relinked;
          }
        }
        // SubD edges are looked up with Find, and a found edge is returned as a NURBS curve.
        if(obj.Geometry is SubD subd && existing.Meta.TryGet(StandardNames.Rhino.Index, out index))
        {
          SubDEdge edge = subd.Edges.Find(index);
          if(edge != null)
          {
            relinked = Garden.Pear<NurbsCurve>(edge.ToNurbsCurve(true), meta);
            return LinkResult.Relinked;
          }
        }

      }
      relinked = existing;
      return LinkResult.Failed;
    }

    public override bool Write(IWriter writer, Name location, Types.Shapes.Region instance)
    {
      writer.Storable(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out Types.Shapes.Region instance)
    {
      instance = reader.Storable<Types.Shapes.Region>(location);
      return instance != null;
    }

    /// <summary>
    /// Only a region with no outer loops is invalid; holes are not inspected.
    /// </summary>
    public override bool Test(Types.Shapes.Region instance, out string invalidReason)
    {
      if(instance.OuterCount == 0)
      {
        invalidReason = "Region is empty";
        return false;
      }

      invalidReason = null;
      return true;
    }

    public override string DescribePrimary(Pear<Types.Shapes.Region> pear) => pear.Item.ToString();

    /// <summary>
    /// Returns null, meaning no secondary text, for pears without a reference id.
    /// </summary>
    public override string DescribeSecondary(Pear<Types.Shapes.Region> pear)
    {
      if(pear.Meta.HasReferenceId())
        return "referenced";

      return null;
    }

    public override bool Length(Types.Shapes.Region instance, out double length)
    {
      length = instance.OuterLength + instance.InnerLength;
      return true;
    }

    /// <summary>
    /// Holes are subtracted: an outer area of 10 with one hole of area 3 gives 7.
    /// </summary>
    public override bool Area(Types.Shapes.Region instance, out double area)
    {
      area = instance.OuterArea - instance.InnerArea;
      return true;
    }

    /// <summary>
    /// A planar region reports zero volume, and the call still counts as a success.
    /// </summary>
    public override bool Volume(Types.Shapes.Region instance, out double volume)
    {
      volume = 0;
      return true;
    }

    public override BoundingBox BoundingBox(Types.Shapes.Region instance) => instance.BoundingBox(Rhino.Geometry.Transform.Identity);

    public override BoundingBox TransformBox(Types.Shapes.Region instance, Transform transformation) => instance.BoundingBox(transformation);

    /// <summary>
    /// The point is first projected onto the region's plane. That projection is the answer whenever
    /// Contains, at a 1e-06 tolerance, classifies it as inside the region or on a boundary.
    /// </summary>
    public override bool ClosestPoint(Types.Shapes.Region instance, Point3d locus, out Point3d site)
    {
      //the simplest way to find the closest point is to project onto the plane of the region
      site = instance.Plane.ClosestPoint(locus);

      //if the closet point is inside the region, then it is the answer
      switch(instance.Contains(site, 1e-06))
      {
        case Types.Shapes.RegionRelation.Inside:
        case Types.Shapes.RegionRelation.OnInner:
        case Types.Shapes.RegionRelation.OnOuter:
          return true;
      }

      //if it isn't, then we need to find the closest point along the boundary
      site = Point3d.Unset;
      double minimumDistanceSquared = Double.PositiveInfinity;

      for(int i = 0; i < instance.OuterCount; ++i)
      {
        Curve[] curves = instance.ToCurves(i);
        foreach(Curve curve in curves)
        {
          if(curve.ClosestPoint(locus, out double parameter))
          {
            Point3d pt = curve.PointAt(parameter);
            double distanceToPt = pt.DistanceToSquared(locus);
            if(distanceToPt < minimumDistanceSquared)
            {
              minimumDistanceSquared = distanceToPt;
              site = pt;
            }
          }
        }
      }

      return site.IsValid;
    }

    /// <summary>
    /// Takes the DistantLocus derived from the bounding box, and on each outer curve finds the
    /// point closest to that far locus as a candidate. FurthestOf then picks the candidate furthest
    /// from locus. With no candidates the site is invalid and the method returns false.
    /// </summary>
    public override bool FurthestPoint(Types.Shapes.Region instance, Point3d locus, out Point3d site)
    {
      Point3d distantLocus = DistantLocus(BoundingBox(instance), locus);
      var candidates = new List<Point3d>(instance.OuterCount);

      for(int i = 0; i < instance.OuterCount; ++i)
      {
        Curve curve = instance.ToCurve(i);
        if(curve.ClosestPoint(distantLocus, out double parameter))
          candidates.Add(curve.PointAt(parameter));
      }

      site = FurthestOf(locus, candidates);
      return site.IsValid;
    }

    public override object Transform(Types.Shapes.Region instance, Transform matrix) => instance.Transform(matrix);

    public override object Deform(Types.Shapes.Region instance, SpaceMorph morph) => null;//morphing isn't possible

    public override IEnumerable<GeometryBase> ToGeometry(Pear<Types.Shapes.Region> pear)
    {
      // Yields one Brep per outer loop, lazily, as the caller enumerates.
      for(int i = 0; i < pear.Item.OuterCount; ++i)
        yield return pear.Item.ToBrep(i);
    }

    public override void Draw(Pear<Types.Shapes.Region> pear, Grasshopper2.Display.DisplayBag bag)
    {
      Types.Shapes.Region.AddToDisplayBag(bag, pear, true);
    }
  }
}
