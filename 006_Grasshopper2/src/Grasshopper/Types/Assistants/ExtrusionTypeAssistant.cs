/*
 * Describes how Grasshopper handles Rhino extrusions as data: ordering, sort and description text,
 * copying, relinking to a Rhino document, file IO, validation, baking, preview, measurement and
 * transformation. Several paths work through a Brep built from the extrusion instead of the
 * extrusion itself. Transform keeps the extrusion type only for similarity matrices, and Deform
 * always returns a Brep or null. Callers of these two methods must therefore accept results that
 * are not extrusions.
 */
using System;
using System.Linq;

using Rhino;
using Rhino.Collections;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

using GrasshopperIO;

using Grasshopper.Components;
using Grasshopper.Data;
using Grasshopper.Data.Meta;
using Grasshopper.Diagnostics;
using Grasshopper.Extensions;
using Grasshopper.Preview;
using Grasshopper.Types.Assistant;
using Grasshopper.UI;
using Prose;

namespace Grasshopper.Types.Assistants {
  public sealed class ExtrusionTypeAssistant : TypeAssistant<Extrusion> {

    public ExtrusionTypeAssistant()
      : base(nameof(Extrusion)) { }

    /// <summary>
    /// Extrusions are ordered by comparing their JSON text under default options with
    /// string.CompareTo. Identical JSON ranks as equal.
    /// </summary>
    public override Comparison<Extrusion> Comparison() {
      return (a,b) => {
        var so = new SerializationOptions();
        string ajs = a.ToJSON(so);
        string bjs = b.ToJSON(so);
        return ajs.CompareTo(bjs);
      };
    }

    /// <summary>
    /// The area comes from a Brep conversion. The text also includes the tight bounding box corners
    /// and the Brep's face list.
    /// </summary>
    public override Text Sort(Extrusion instance) {
      Brep brep = instance.ToBrep();
      double area = AreaMassProperties.Compute(brep).Area;
      BoundingBox bbox = instance.GetBoundingBox(true);
      return Text.Create("extrusion area:", area, " min:", bbox.Min, " max:", bbox.Max," n: ", brep.Faces);
    }

    public override Extrusion Copy(Extrusion instance) {
      return instance.Duplicate() as Extrusion;
    }

    /// <summary>
    /// Relinking needs three things: a reference id in the metadata, a Rhino object with that id,
    /// and geometry on that object that is still an extrusion. On success, a duplicate of the
    /// document geometry is paired with the old metadata. In every other case, the existing pear is
    /// returned along with false.
    /// </summary>
    public override bool Link(Pear<Extrusion> existing, out IPear relinked, RhinoDoc document) {
      if (existing.Meta.HasReferenceId(out Guid referenced_id)) {
        var reference = document.Objects.FindId(referenced_id);
        if (reference is RhinoObject referred_object && referred_object.Geometry is Extrusion referenced) {
          relinked = Garden.Pear(referenced.Duplicate() as Extrusion, existing.Meta);
          return !relinked.IsEmpty;
        }
      }
      relinked = existing;
      return false;
    }

    public override bool Write(IWriter writer, Location location, Extrusion instance) {
      writer.CommonObject(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Location location, out Extrusion instance) {
      // If the location is not an entry, or its object is not an extrusion, the method returns
      // false and instance is null.
      if (reader.IsEntry(location)) {
        instance = reader.CommonObject(location) as Extrusion;
        return instance != null;
      }
      instance = null;
      return false;
    }

    /// <summary>
    /// reasonWhyNot holds Rhino's validity log only when validation fails; when the extrusion is
    /// valid, it is null.
    /// </summary>
    public override bool Test(Extrusion instance,out string reasonWhyNot) {
      bool valid = instance.IsValidWithLog(out var log);
      if (!valid) {
        reasonWhyNot = log;
        return false;
      }
      reasonWhyNot = null;
      return true;
    }

    public override string DescribePrimary(Pear<Extrusion> pear) {
      var clauses = new SentenceFormatter();
      if (!pear.Item.IsValid) {
        clauses.AddClause("invalid");
      }
      // Clauses are added in a fixed order: "invalid" if needed, then solid or open, then the
      // counts. For example, ProfileCount 2 with CapCount 0 produces "extrusion with 2 profiles
      // and no caps".
      clauses.AddClause(pear.Item.IsSolid ? "solid" : "open");
      string profiles = pear.Item.ProfileCount switch {
        0 => "no profiles",
        1 => "1 profile",
        _ => pear.Item.ProfileCount + " profiles"
      };
      string caps = pear.Item.CapCount switch {
        0 => "no caps",
        1 => "1 cap",
        _ => pear.Item.CapCount + " caps"
      };
      clauses.AddClause("extrusion with " + profiles + " and " + caps);
      return clauses.ToString();
    }

    public override Guid[] Bake(Pear<Extrusion> pear, RhinoDoc document, ObjectAttributes attributes) {
      if (pear.IsEmpty) {
        return null;
      }
      // Invalid extrusions are logged and not added to the document. On success, the array holds
      // the single id returned by AddExtrusion.
      if (!pear.Item.IsValid) {
        Logger.Add(Level.Warning, "An invalid surface was found. Invalid geometry may affect the integrity of the Rhino document and will therefore not be baked.");
        return null;
      }
      Guid id = document.Objects.AddExtrusion(pear.Item, attributes);
      return new[] { id };
    }

    public override void Draw(Pear<Extrusion> pear, PreviewBag bag) {
      bag.AddBeam(pear);
    }

    /// <summary>
    /// Area and Volume always report success, taking the value straight from the mass-property
    /// computation.
    /// </summary>
    public override bool Area(Extrusion instance, out double area) {
      var surface = AreaMassProperties.Compute(instance);
      area = surface.Area;
      return true;
    }

    public override bool Volume(Extrusion instance, out double volume) {
      var solid = VolumeMassProperties.Compute(instance);
      volume = solid.Volume;
      return true;
    }

    public override BoundingBox BoundingBox(Extrusion instance) {
      return instance.GetBoundingBox(true);
    }

    public override BoundingBox TransformBox(Extrusion instance, Transform transformation) {
      return instance.GetBoundingBox(transformation);
    }

    public override object Transform(Extrusion instance, Transform matrix) {
      // Non-similarity matrices, such as shear or non-uniform scale, are applied to a Brep made
      // from the extrusion. Similarity matrices duplicate the extrusion first, so the input
      // instance is never modified.
      if (matrix.SimilarityType == Rhino.Geometry.TransformSimilarityType.NotSimilarity) {
        var brep = instance.ToBrep();
        brep.Transform(matrix);
        return brep;
      }
      instance = instance.Duplicate() as Extrusion;
      instance.Transform(matrix);
      return instance;
    }

    public override object Deform(Extrusion instance, SpaceMorph morph) {
      // Morphing always works on a Brep copy. If Morph reports failure, the result is null rather
      // than the unmorphed Brep.
      var brep = instance.ToBrep();
      return morph.Morph(brep) ? brep : null;
    }

  }

}
