/*
 * Supplies the mesh behaviour that the TypeAssistant base exposes: ordering, equality, copying,
 * text and descriptions, file storage, relinking to Rhino document objects, display, measurement
 * and geometric transformation. Copy, Link, Transform and Deform work on duplicates, so the
 * incoming mesh is not changed. Area feeds both Sort and the measurements. Meshes that fail
 * IsValid get NaN and a false return instead of a computed value.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Display;
using Grasshopper2.Extensions;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.FileIO;
using Rhino.Geometry;

namespace Grasshopper2.Types.Assistants
{
  public sealed class MeshTypeAssistant : TypeAssistant<Mesh>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.Mesh;

    public MeshTypeAssistant()
      : base("mesh")
    {
    }

    /// <summary>
    /// Nulls sort before any mesh. Because the reference check comes first, two nulls compare as 0.
    /// </summary>
    public override int Sort(Mesh? a, Mesh? b)
    {
      if (ReferenceEquals(a, b))
      {
        return 0;
      }

      if (a == null)
      {
        return -1;
      }

      if (b == null)
      {
        return 1;
      }

      // Meshes are ordered by area; invalid meshes, whose area cannot be computed, sort before
      // valid ones and count as equal to each other.
      bool hasA = Area(a, out double areaA);
      bool hasB = Area(b, out double areaB);
      if (hasA && hasB)
      {
        return areaA.CompareTo(areaB);
      }

      return hasA.CompareTo(hasB);
    }

    public override bool Same(Mesh? a, Mesh? b)
    {
      if (ReferenceEquals(a, b))
      {
        return true;
      }

      if (a is null || b is null)
      {
        return false;
      }

      // Equality is by serialized content. Both meshes are written to JSON with the same default
      // options, and the two texts must match character for character, so any difference in what
      // gets serialized makes the meshes count as different.
      var options = new SerializationOptions();
      string json1 = a.ToJSON(options);
      string json2 = b.ToJSON(options);
      return json1.Equals(json2, StringComparison.Ordinal);
    }

    public override Prose.Text? Text(Mesh instance)
    {
      // If Compute returns null, the area prints as NaN instead of throwing.
      var mass = AreaMassProperties.Compute(instance);
      var box = instance.GetBoundingBox(accurate: true);
      return Prose.Text.Create("mesh area:", mass?.Area ?? double.NaN, " min:", box.Min, " max:", box.Max, " n: ", instance.Faces.Count);
    }

    public override Mesh? Copy(Mesh instance)
    {
      return instance.DuplicateMesh();
    }

    /// <summary>
    /// Refreshes a mesh that was referenced from the Rhino document by looking up the id stored in
    /// the pear's metadata again. The result is Unchanged when the geometry and user-string
    /// metadata still match, and Relinked with a new pear otherwise. It is Failed when there is no
    /// id, the object is gone or it no longer holds a mesh; the existing pear is then handed back.
    /// </summary>
    public override LinkResult Link(Data.Pear<Mesh> existing, out Data.IPear? relinked, RhinoDoc document)
    {
      if (existing.HasMeta() && existing.Meta!.HasReferenceId(out var id))
      {
        var rhobj = document.Objects.FindId(id);
        if (rhobj is not null && rhobj.Geometry is Mesh geometry)
        {
          var userMeta = RelinkMetaDataFromUserStrings(existing.Meta, rhobj.Attributes, true);
          if (Relinking.IsUnchanged(existing.Item, existing.Meta, geometry, userMeta))
          {
            relinked = existing;
            return LinkResult.Unchanged;
          }
          else
          {
            // The document's mesh is duplicated so the new pear does not share the instance owned
            // by the Rhino object.
            relinked = Garden.Pear(geometry.DuplicateMesh(), userMeta);
            return relinked is null ? LinkResult.Failed : LinkResult.Relinked;
          }
        }
      }

      relinked = existing;
      return LinkResult.Failed;
    }

    public override void Draw(Data.Pear<Mesh> pear, DisplayBag bag)
    {
      bag.AddMesh(pear, true);
    }

    public override bool Write(IWriter writer, Name location, Mesh instance)
    {
      writer.CommonObject(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out Mesh? instance)
    {
      var common = reader.CommonObject(location);
      instance = common as Mesh;
      return instance is not null;
    }

    /// <summary>
    /// Validity.Describe adds whatever problems it finds to the sentence. The mesh passes only when
    /// nothing was added.
    /// </summary>
    public override bool Test(Mesh instance, out string? invalidReason)
    {
      var sentence = new Sentence();
      Validity.Describe(sentence, instance);
      invalidReason = sentence;
      return sentence.Count == 0;
    }

    public override string DescribePrimary(Data.Pear<Mesh> pear)
    {
      var sentence = new Sentence(", ");
      if (pear.Meta.HasReferenceId())
      {
        sentence.Adjective("referenced");
      }

      if (!pear.Item.IsValid)
      {
        sentence.Adjective("invalid");
      }

      if (pear.Item.IsSolid)
      {
        sentence.Adjective("solid");
      }

      // The facet phrase is stored in vtxStr and the vertex phrase in facStr. A mesh with 8
      // vertices and 6 faces therefore gets the clause "mesh with 8 vertices and 6 facets".
      string vtxStr = pear.Item.Faces.Count switch { 0 => "no facets", 1 => "1 facet", _ => $"{pear.Item.Faces.Count} facets" };
      string facStr = pear.Item.Vertices.Count switch { 0 => "no vertices", 1 => "1 vertex", _ => $"{pear.Item.Vertices.Count} vertices" };
      sentence.Clause($"mesh with {facStr} and {vtxStr}");
      return sentence.ToString();
    }

    public override BoundingBox BoundingBox(Mesh instance)
    {
      return instance.GetBoundingBox(accurate: true);
    }

    public override BoundingBox TransformBox(Mesh instance, Transform transformation)
    {
      // Passing the transformation lets Rhino compute the box of the transformed mesh without
      // duplicating it.
      return instance.GetBoundingBox(transformation);
    }

    /// <summary>
    /// Only valid meshes are measured. Invalid ones report NaN and false, which Sort relies on to
    /// place them first.
    /// </summary>
    public override bool Area(Mesh instance, out double area)
    {
      if (instance.IsValid)
      {
        var mass = AreaMassProperties.Compute(instance);
        area = mass.Area;
        return true;
      }

      area = double.NaN;
      return false;
    }

    /// <summary>
    /// Uses the same validity gate as Area, but computes volume mass properties instead.
    /// </summary>
    public override bool Volume(Mesh instance, out double volume)
    {
      if (instance.IsValid)
      {
        var mass = VolumeMassProperties.Compute(instance);
        volume = mass.Volume;
        return true;
      }

      volume = double.NaN;
      return false;
    }

    public override bool ClosestPoint(Mesh instance, Point3d locus, out Point3d site)
    {
      // Success is judged by whether the returned point is valid, not by a separate flag.
      site = instance.ClosestPoint(locus);
      return site.IsValid;
    }

    /// <summary>
    /// Scans every vertex and compares squared distances, which keeps the distance order without
    /// square roots. A mesh with no vertices leaves site Unset and returns false. Only vertices are
    /// candidates.
    /// </summary>
    public override bool FurthestPoint(Mesh instance, Point3d locus, out Point3d site)
    {
      site = Point3d.Unset;
      double far = double.NegativeInfinity;
      for (int i = 0; i < instance.Vertices.Count; ++i)
      {
        var q = instance.Vertices.Point3dAt(i);
        double sq = q.DistanceToSquared(locus);
        if (sq > far)
        {
          far = sq;
          site = q;
        }
      }

      return site.IsValid;
    }

    /// <summary>
    /// Invalid meshes yield nothing, so callers converting to Rhino geometry never receive them.
    /// </summary>
    public override IEnumerable<GeometryBase> ToGeometry(Data.Pear<Mesh> pear)
    {
      if (pear.Item.IsValid)
      {
        yield return pear.Item;
      }

      yield break;
    }

    public override object? Transform(Mesh instance, Transform matrix)
    {
      var geo = instance.DuplicateMesh();
      geo.Transform(matrix);
      // A negative determinant means the matrix mirrors space, which turns the faces inside out.
      // Flipping the normals, face winding and ngon boundaries gives the copy the same sidedness
      // as the input. For example, a mirror across the world YZ plane has determinant -1.
      if (matrix.Determinant < 0.0)
      {
        geo.Flip(vertexNormals: true, faceNormals: true, faceOrientation: true, ngonsBoundaryDirection: true);
      }

      return geo;
    }

    public override object? Deform(Mesh instance, SpaceMorph morph)
    {
      var geo = instance.DuplicateMesh();
      // If the morph reports failure, the copy is discarded and null is returned.
      if (!morph.Morph(geo))
      {
        return null;
      }

      // The morph moves vertices independently, so the normals are recomputed to match the new
      // shape.
      geo.RebuildNormals();
      return geo;
    }
  }
}
