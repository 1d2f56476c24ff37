/*
 * Adapts Rhino curves to the TypeAssistant contract: equality, ordering, text, persistence,
 * validation, measurement, transformation, drawing and re-linking. Area, AreaCentroid, Transform
 * and Deform work on duplicates, so curves held in pears are not altered. Link is the one method
 * that reads a Rhino document. It resolves a stored reference id to an object and, guided by an
 * optional index in the metadata, takes the whole curve, one curve segment, or an edge of a Brep,
 * Extrusion, Surface or SubD.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using GrasshopperIO;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Input.Custom;
using Rhino.Runtime;
using Rhino.UI;

namespace Grasshopper2.Types.Assistants
{
  public sealed class RhinoCurveTypeAssistant : TypeAssistant<Curve>
  {
    public override UI.Icon.IIcon Icon { get; } = UI.Icon.StandardIcons.Parameters.Curve;

    public RhinoCurveTypeAssistant()
      : base("curve")
    {
    }

    /// <summary>
    /// Identical references, including two nulls, count as the same. Otherwise two curves match
    /// only when their JSON serializations under default options are equal character for character.
    /// </summary>
    public override bool Same(Curve a, Curve b)
    {
      if (a == b)
        return true;

      if (a is null || b is null)
        return false;

      var opt = new SerializationOptions();
      return string.Equals(a.ToJSON(opt), b.ToJSON(opt), StringComparison.Ordinal);
    }

    /// <summary>
    /// Length in this class always returns true, so the result is the CompareTo of the two lengths.
    /// For example, lengths 3 and 5 give a negative value.
    /// </summary>
    public override int Sort(Curve a, Curve b)
    {
      if (a == b)
        return 0;

      return Length(a, out double A) && Length(b, out double B)
        ? A.CompareTo(B)
        : -1;
    }

    public override Text Text(Curve instance)
    {
      return Prose.Text.Create(
        "curve length:", instance.GetLength(),
        " start:", instance.PointAtStart,
        " end:", instance.PointAtEnd,
        " degree:", instance.Degree,
        " domain:", instance.Domain,
        " spans:", instance.SpanCount);
    }

    public override Curve Copy(Curve instance)
    {
      return instance.DuplicateCurve();
    }

    /// <summary>
    /// Returns Failed with the existing pear when the metadata has no reference id, the id no
    /// longer resolves, or neither the geometry type nor the index fits any case below.
    /// </summary>
    public override LinkResult Link(Pear<Curve> existing, out IPear relinked, RhinoDoc document)
    {
      if (existing.Meta.HasReferenceId(out var guid))
      {
        var rhobj = document.Objects.FindId(guid);
        if (rhobj is null)
        {
          relinked = existing;
          return LinkResult.Failed;
        }

        // Metadata is refreshed from the object's attribute user strings. The segment case keeps
        // existing.Meta, and the unchanged case returns the existing pear.
        var meta = RelinkMetaDataFromUserStrings(existing.Meta, rhobj.Attributes, true);
        if (rhobj.Geometry is Curve cur)
        {
          if (existing.Meta.TryGet(StandardNames.Rhino.Index, out int selector))
          {
            // Curve Edge
            var segments = cur.DuplicateSegments();
            // An out-of-range index is clamped rather than rejected: with three segments, index 5
            // selects segment 2 and -1 selects segment 0.
            var selected = segments[selector.Clip(0, segments.Length - 1)];
            relinked = Garden.Pear(selected, existing.Meta);
            return LinkResult.Relinked;
          }

          // Without an index the whole curve is used. When Relinking reports no change, the
          // existing pear is returned and no copy is made.
          if (Relinking.IsUnchanged(existing.Item, existing.Meta, cur, meta))
          {
            relinked = existing;
            return LinkResult.Unchanged;
          }

          relinked = Garden.Pear(cur.DuplicateCurve(), meta);
          return LinkResult.Relinked;
        }

        if (rhobj.Geometry is Brep brep)
        {
          // Brep, extrusion and surface edge indices are range-checked, not clamped, so a bad
          // index falls through to Failed.
          if (existing.Meta.TryGet(StandardNames.Rhino.Index, out int index) && index >= 0 && index < brep.Edges.Count)
          {
            // Brep Edge
            relinked = Garden.Pear(brep.Edges[index].DuplicateCurve(), meta);
            return LinkResult.Relinked;
          }
        }

        if (rhobj.Geometry is Extrusion ext)
        {
          // Extrusions and surfaces are converted to a Brep so the same edge-index scheme applies.
          if (existing.Meta.TryGet(StandardNames.Rhino.Index, out int index))
          {
            // Extrusion Edge
            brep = ext.ToBrep();
            if (index >= 0 && index < brep.Edges.Count)
            {
              relinked = Garden.Pear(brep.Edges[index].DuplicateCurve(), meta);
              return LinkResult.Relinked;
            }
          }
        }

        if (rhobj.Geometry is Surface cbr)
        {
          if (existing.Meta.TryGet(StandardNames.Rhino.Index, out int index))
          {
            // Surface Edge
            brep = cbr.ToBrep();
            if (index >= 0 && index < brep.Edges.Count)
            {
              relinked = Garden.Pear(brep.Edges[index].DuplicateCurve(), meta);
              return LinkResult.Relinked;
            }
          }
        }

        if (rhobj.Geometry is SubD sd)
        {
          if (existing.Meta.TryGet(StandardNames.Rhino.Index, out int index))
          {
            // Subd Edge
            var edge = sd.Edges.Find(index);
            if (edge is not null)
            {
              relinked = Garden.Pear(edge.ToNurbsCurve(true), meta);
              return LinkResult.Relinked;
            }
          }
        }
      }

      relinked = existing;
      return LinkResult.Failed;
    }

    public override bool Write(IWriter writer, Name location, Curve instance)
    {
      writer.CommonObject(location, instance);
      return true;
    }

    /// <summary>
    /// Returns false with a null instance when nothing is stored at the location or when the stored
    /// object is not a Curve.
    /// </summary>
    public override bool Read(IReader reader, Name location, out Curve instance)
    {
      if (reader.HasItem(location))
      {
        instance = reader.CommonObject(location) as Curve;
        return instance is not null;
      }

      instance = null;
      return false;
    }

    /// <summary>
    /// The curve is valid when Validity.Describe adds nothing to the sentence. Otherwise the
    /// collected reasons become invalidReason.
    /// </summary>
    public override bool Test(Curve instance, out string invalidReason)
    {
      var invalid = new UI.Sentence();
      Validity.Describe(invalid, instance);
      invalidReason = invalid;
      return invalid.Count == 0;
    }

    /// <summary>
    /// Builds comma-separated text: "planar" if applicable, then "closed" or "open", then the
    /// length formatted by FormatMin.
    /// </summary>
    public override string DescribePrimary(Pear<Curve> pear)
    {
      var desc = new UI.Sentence(", ");
      if (pear.Item.IsPlanar())
        desc.Adjective("planar");
      desc.Adjective(pear.Item.IsClosed ? "closed" : "open");

      string len = FormatMin.Format(pear.Item.GetLength());
      desc.Clause("curve l:" + len);

      return desc;
    }

    public override string DescribeSecondary(Pear<Curve> pear)
    {
      if (pear.Meta.HasReferenceId())
        return "referenced";

      if (!pear.Item.IsValid)
        return "invalid";

      return null;
    }

    public override bool Length(Curve instance, out double length)
    {
      length = instance.GetLength();
      return true;
    }

    /// <summary>
    /// Only planar curves give an area. An open curve that can be closed within 1e-6 is closed on a
    /// duplicate, so the caller's curve stays open. A curve that stays open, or a null
    /// AreaMassProperties result, returns false with area 0.
    /// </summary>
    public override bool Area(Curve instance, out double area)
    {
      if (instance.IsPlanar() is true)
      {
        if (!instance.IsClosed && instance.IsClosable(1e-6))
        {
          instance = instance.DuplicateCurve();
          instance.MakeClosed(1e-6);
        }

        if (instance.IsClosed)
        {
          var amp = AreaMassProperties.Compute(instance);
          if (amp is not null)
          {
            area = amp.Area;
            return true;
          }
        }
      }

      area = 0;
      return false;
    }

    /// <summary>
    /// A curve encloses no volume, so zero is reported as a success.
    /// </summary>
    public override bool Volume(Curve instance, out double volume)
    {
      volume = 0.0;
      return true;
    }

    public override BoundingBox BoundingBox(Curve instance)
    {
      return instance.GetBoundingBox(true);
    }

    public override BoundingBox TransformBox(Curve instance, Transform transformation)
    {
      return instance.GetBoundingBox(transformation);
    }

    public override object Transform(Curve instance, Transform matrix)
    {
      instance = instance.DuplicateCurve();
      instance.Transform(matrix);
      return instance;
    }

    public override object Deform(Curve instance, SpaceMorph morph)
    {
      var copy = instance.DuplicateCurve();
      return morph.Morph(copy) ? copy : null;
    }

    /// <summary>
    /// Turns the parameter found by the curve's ClosestPoint into a point. On failure, site is
    /// Point3d.Unset.
    /// </summary>
    public override bool ClosestPoint(Curve instance, Point3d locus, out Point3d site)
    {
      if (instance.ClosestPoint(locus, out double param) == true)
      {
        site = instance.PointAt(param);
        return true;
      }

      site = Point3d.Unset;
      return false;
    }

    public override bool FurthestPoint(Curve instance, Point3d locus, out Point3d site)
    {
      // Reuses ClosestPoint against a locus that DistantLocus derives from the curve's quick,
      // inexact bounding box.
      var distantLocus = DistantLocus(instance.GetBoundingBox(accurate: false), locus);
      return ClosestPoint(instance, distantLocus, out site);
    }

    /// <summary>
    /// Open curves fail at once. A closed, non-planar curve is fitted to a plane within tolerance
    /// 1.0 and projected onto it on a duplicate; if no plane fits, area is NaN. Success also needs
    /// a valid centroid.
    /// </summary>
    public override bool AreaCentroid(Curve instance, out double area, out Point3d centroid)
    {
      if (!instance.IsClosed)
      {
        area = double.NaN;
        centroid = Point3d.Unset;
        return false;
      }

      if (instance.IsPlanar() == false)
      {
        if (!instance.TryGetPlane(out var plane, 1.0))
        {
          area = double.NaN;
          centroid = Point3d.Unset;
          return false;
        }

        instance = instance.DuplicateCurve();
        instance.Transform(global::Rhino.Geometry.Transform.PlanarProjection(plane));
      }

      var massprops = AreaMassProperties.Compute(instance);
      if (massprops is not null)
      {
        area = massprops.Area;
        centroid = massprops.Centroid;
        return centroid.IsValid;
      }

      area = double.NaN;
      centroid = Point3d.Unset;
      return false;
    }

    public override System.Collections.Generic.IEnumerable<GeometryBase> ToGeometry(Pear<Curve> pear)
    {
      if (pear.Item.IsValid)
        yield return pear.Item;
    }

    public override void Draw(Pear<Curve> pear, DisplayBag bag)
    {
      bag.AddCurve(pear);
    }
  }
}
