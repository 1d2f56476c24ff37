/*
 * Supplies the general type behaviour for SubD values: ordering, equality, persistence, relinking
 * to document objects, description, drawing and geometric queries. Area and volume go through the
 * Brep conversion cache owned by SubDSurfaceAssistant, while Text converts directly. Every
 * operation that returns changed geometry works on a duplicate, so the input instance is never
 * modified. Missing or failed results show up as NaN, null, Unset or a false return rather than
 * exceptions raised here.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;
using Rhino.FileIO;

using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.Types.Assistant;

using static Grasshopper2.Prose;

using GrasshopperIO;

namespace Grasshopper2.Types.Assistants
{
  /// <summary>
  /// Type assistant for native Rhino 8 SubD objects.
  /// </summary>
  public sealed class SubDTypeAssistant : TypeAssistant<SubD>
  {
    #region METHODS
    /// <inheritdoc/>
    public override IIcon Icon { get; } = StandardIcons.Parameters.Surface;


    /// <inheritdoc/>
    public SubDTypeAssistant()
    : base("SubD")
    {
    }


    /// <inheritdoc/>
    public override int Sort(SubD a, SubD b)
    {
      // Reference equality comes first, so two nulls compare equal. After that, null sorts before
      // any SubD, and non-null values are ordered by area.
      if (a == b) return 0;
      if (a is null) return -1;
      if (b is null) return 1;

      if (Area(a, out var area_a) && Area(b, out var area_b))
        return area_a.CompareTo(area_b);
      // If either area cannot be computed, the result is -1 regardless of argument order.
      return -1;
    }


    /// <inheritdoc/>
    public override bool Same(SubD a, SubD b)
    {
      if (a == b) return true;
      if (a is null || b is null) return false;

      var options = new SerializationOptions();
      // Equality means identical JSON produced with default options, compared ordinally. This
      // makes it a structural comparison rather than reference equality.
      return string.Equals(a.ToJSON(options), b.ToJSON(options), StringComparison.Ordinal);
    }


    /// <inheritdoc/>
    public override Text Text(SubD instance)
    {
      // The area comes from a direct Brep conversion, not from the shared cache. If the mass
      // computation returns null, the area is printed as NaN.
      var area = AreaMassProperties.Compute(instance.ToBrep(SubDToBrepOptions.DefaultPacked))?.Area ?? double.NaN;
      var bbox = instance.GetBoundingBox(true);
      return $"area:{area} min:{bbox.Min} max:{bbox.Max} n: {instance.Faces.Count}";
    }


    /// <inheritdoc/>
    public override SubD Copy(SubD instance) => instance.Duplicate() as SubD;


    /// <inheritdoc/>
    public override LinkResult Link(Pear<SubD> existing, out IPear relinked, RhinoDoc document)
    {
      // Only pears that carry a reference id can be relinked. Without one, the method falls
      // through to Failed.
      if (existing.Meta.HasReferenceId(out var id))
      {
        var rhObj = document.Objects.FindId(id);
        if (rhObj is null)
        {
          // A referenced object that no longer exists in the document leaves the existing pear in
          // place and reports failure.
          relinked = existing;
          return LinkResult.Failed;
        }

        if (rhObj.Geometry is SubD refSubD)
        {
          // Metadata is rebuilt from the Rhino object's user strings before the unchanged check,
          // so a change in the strings alone also counts as a change.
          var md = RelinkMetaDataFromUserStrings(existing.Meta, rhObj.Attributes, true);

          if (Relinking.IsUnchanged(existing.Item, existing.Meta, refSubD, md))
          {
            relinked = existing;
            return LinkResult.Unchanged;
          }

          // The document geometry is duplicated, so the new pear does not share the object owned
          // by the document.
          relinked = Garden.Pear(refSubD.Duplicate() as SubD, md);
          return LinkResult.Relinked;
        }
      }

      // This is also reached when the referenced object's geometry is not a SubD.
      relinked = existing;
      return LinkResult.Failed;
    }


    /// <inheritdoc/>
    public override bool Write(IWriter writer, Name location, SubD instance)
    {
      writer.CommonObject(location, instance);
      return true;
    }


    /// <inheritdoc/>
    public override bool Read(IReader reader, Name location, out SubD instance)
    {
      if (reader.HasItem(location))
      {
        // The read succeeds only when the stored object is actually a SubD. Any other object type
        // gives null and false.
        instance = reader.CommonObject(location) as SubD;
        return instance is object;
      }
      instance = null;
      return false;
    }


    /// <inheritdoc/>
    public override bool Test(SubD instance, out string invalidReason)
    {
      var wrapper = new Sentence();
      // As for strings, an empty sentence means the SubD passed validation.
      Validity.Describe(wrapper, instance);
      invalidReason = wrapper;
      return wrapper.Count == 0;
    }


    /// <inheritdoc/>
    public override string DescribePrimary(Pear<SubD> pear) =>
      SurfaceTypeAssistant.FormatSurfaceDescription("SubD", pear.Item.IsSolid, pear.Item.Faces.Count, pear.Item.Edges.Count);


    /// <inheritdoc/>
    public override string DescribeSecondary(Pear<SubD> pear)
    {
      // A referenced SubD is labelled "referenced" even when it is also invalid, because that
      // check comes first.
      if (pear.Meta.HasReferenceId()) return "referenced";
      if (!pear.Item.IsValid) return "invalid";
      return null;
    }


    /// <inheritdoc/>
    public override IEnumerable<GeometryBase> ToGeometry(Pear<SubD> pear)
    {
      // Invalid SubDs yield no geometry at all. Valid ones are handed out as duplicates.
      if (pear.Item.IsValid) yield return pear.Item.Duplicate();
    }


    /// <inheritdoc/>
    public override void Draw(Pear<SubD> pear, DisplayBag bag)
    {
      bag.AddSubD(pear);
    }


    /// <inheritdoc/>
    public override bool Area(SubD instance, out double area)
    {
      // Failure is reported when the conversion or the mass computation fails.
      var mass = AreaMassProperties.Compute(SubDSurfaceAssistant.RiskyCache.ToBrep(instance));
      // A null mass result gives NaN, and the return value then reports the failure.
      area = mass?.Area ?? double.NaN;
      return mass is object;
    }


    /// <inheritdoc/>
    public override bool Volume(SubD instance, out double volume)
    {
      // The volume follows the same pattern as Area, using the same cached Brep conversion, so it
      // is NaN with a false return when the computation yields nothing.
      var mass = VolumeMassProperties.Compute(SubDSurfaceAssistant.RiskyCache.ToBrep(instance));
      volume = mass?.Volume ?? double.NaN;
      return mass is object;
    }


    /// <inheritdoc/>
    public override BoundingBox BoundingBox(SubD instance) => instance.GetBoundingBox(true);


    /// <inheritdoc/>
    public override bool ClosestPoint(SubD instance, Point3d locus, out Point3d site)
    {
      // Success is judged only by whether the returned point is valid.
      site = instance.ClosestPoint(locus);
      return site.IsValid;
    }


    /// <inheritdoc/>
    public override bool FurthestPoint(SubD instance, Point3d locus, out Point3d site) =>
      ClosestPoint(instance, DistantLocus(instance.GetBoundingBox(true), locus), out site);


    /// <inheritdoc/>
    public override BoundingBox TransformBox(SubD instance, Transform transformation) => instance.GetBoundingBox(transformation);


    /// <inheritdoc/>
    public override object Transform(SubD instance, Transform matrix)
    {
      // The transform is applied to a duplicate so the input stays unchanged.
      var subd = instance.Duplicate() as SubD;
      subd.Transform(matrix);
      // A negative determinant means the transform mirrors the shape. The SubD is then flipped so
      // its orientation is restored.
      if (matrix.Determinant < 0) subd.Flip();
      return subd;
    }


    /// <inheritdoc/>
    public override object Deform(SubD instance, SpaceMorph morph)
    {
      var subd = instance.Duplicate();
      // A failed morph returns null instead of a partly deformed duplicate.
      if (morph.Morph(subd)) return subd;
      return null;
    }
    #endregion
  }
}
