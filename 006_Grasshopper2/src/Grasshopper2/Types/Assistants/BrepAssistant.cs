/*
 * Lets the generic geometry and surface machinery handle Rhino `Brep` values.
 * `BrepSurfaceAssistant` answers surface queries: planarity, closest parameters, evaluation at a
 * `SurfaceLocus`, exploding, slicing and flipping. Each locus query resolves to a face index plus
 * a (u,v) pair and is answered by that one `BrepFace`. `BrepTypeAssistant` covers type-level work:
 * sorting by area, equality by data checksum, text, relinking to Rhino document objects, I/O,
 * validation, descriptions, drawing and transforms. Methods that change geometry (`FlipDirection`,
 * `Transform`, `Deform`) duplicate the brep first, so the input is left untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI.Icon;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.Runtime;

namespace Grasshopper2.Types.Assistants
{
  public sealed class BrepSurfaceAssistant : SurfaceAssistant<Brep>
  {
    public override BoundingBox BoundingBox(Brep instance)
    {
      return instance.GetBoundingBox(true);
    }

    public override bool IsClosed(Brep instance)
    {
      return instance.IsSolid;
    }

    /// <summary>
    /// Uses the plane-and-deviation overload below. A failed fit yields a NaN deviation, and `NaN
    /// &lt;= tolerance` is false, so such breps are reported as non-planar.
    /// </summary>
    public override bool IsPlanar(Brep instance, double tolerance)
    {
      IsPlanar(instance, out _, out double deviation);
      return deviation <= tolerance;
    }

    public override void IsPlanar(Brep instance, out Plane plane, out double deviation)
    {
      // A single face with `IsSurface` true can be tested against its own surface. Every other
      // brep goes through the mesh-based fit in the else branch.
      if (instance.Faces.Count == 1 && instance.Faces[0].IsSurface)
      {
        BrepFace face = instance.Faces[0];
        // The boolean result of `TryGetPlane` is ignored; the deviation measured afterwards
        // decides planarity.
        face.TryGetPlane(out plane, 1000);

        // Reversing the normal makes the plane face the same way as the face's visible normal
        // rather than its underlying surface's normal.
        if (face.OrientationIsReversed)
          plane = new Plane(plane.Origin, -plane.Normal);

        deviation = SurfaceSurfaceAssistant.PlaneDeviation(face, plane);
      }
      else
      {
        // Meshes the brep coarsely and fits a least-squares plane through the vertices of all the
        // meshes together.
        var meshes = instance.ToMeshSafe(PlanarityMeshParameters);
        var all = new List<Point3d>();
        foreach (var mesh in meshes)
          all.AddRange(mesh.Vertices.ToPoint3dArray());

        PlaneFitResult result = Plane.FitPlaneToPoints(all, out plane);
        if (result == PlaneFitResult.Failure)
        {
          plane = Plane.Unset;
          deviation = double.NaN;
          return;
        }
        // The fitted plane's normal direction is arbitrary, so it is turned to agree with the
        // meshes before the deviation is measured against the whole brep.
        AlignWithMeshes(meshes, ref plane);
        deviation = SurfaceSurfaceAssistant.PlaneDeviation(instance, plane);
      }
    }

    /// <summary>
    /// Sums triangle cross products into an area-weighted normal over all meshes, then flips the
    /// plane if the plane points against it. A quad A,B,C,D counts as triangles ABC and ACD. If the
    /// sum is zero or invalid, as when opposing faces cancel, the plane is left as it was.
    /// </summary>
    static void AlignWithMeshes(IEnumerable<Mesh> meshes, ref Plane plane)
    {
      var all = Vector3d.Zero;
      foreach (var mesh in meshes)
      {
        var points = mesh.Vertices.ToPoint3dArray();
        foreach (var face in mesh.Faces)
        {
          all += Vector3d.CrossProduct(points[face.B] - points[face.A], points[face.C] - points[face.A]);
          if (face.IsQuad)
            all += Vector3d.CrossProduct(points[face.C] - points[face.A], points[face.D] - points[face.A]);
        }
      }

      if (all.IsValid && !all.IsZero && plane.Normal * all < 0)
        plane = new Plane(plane.Origin, -plane.Normal);
    }

    /// <summary>
    /// Meshing settings used only for planarity fitting; these favour simple meshing and skip
    /// refinement, curvature and closed-object post-processing.
    /// </summary>
    static readonly MeshingParameters PlanarityMeshParameters = new MeshingParameters(0)
    {
      SimplePlanes = true,
      JaggedSeams = true,
      RefineGrid = false,
      ComputeCurvature = false,
      ClosedObjectPostProcess = false
    };

    public override Brep ConvertToBrep(Brep instance)
    {
      return instance;
    }

    public override SurfaceLocus FindClosestParameter(Brep instance, Point3d point)
    {
      // A maximum distance of `double.MaxValue` means any point finds a closest component. The hit
      // may be a face, an edge or some other component.
      if (!instance.ClosestPoint(point, out Point3d position, out var index, out double u, out double v, double.MaxValue, out var direction))
        return SurfaceLocus.Unset;

      switch (index.ComponentIndexType)
      {
        // An edge hit gives `u` as an edge parameter, not face coordinates. The edge point is
        // therefore projected onto the first adjacent face to get that face's (u,v).
        case ComponentIndexType.BrepEdge:
          {
            BrepEdge edge = instance.Edges[index.Index];
            int face = edge.AdjacentFaces()[0];
            if (!instance.Faces[face].ClosestPoint(edge.PointAt(u), out u, out v))
              return SurfaceLocus.Unset;

            return SurfaceLocus.FromIntrinsic(new Point2d(u, v), face);
          }

        case ComponentIndexType.BrepFace:
          return SurfaceLocus.FromIntrinsic(new Point2d(u, v), index.Index);
      }
      // Other component types, such as a vertex hit, produce no locus.
      return SurfaceLocus.Unset;
    }

    public override Point3d EvaluatePosition(Brep instance, SurfaceLocus locus)
    {
      // `ResolveToParameter` supplies the face index and face parameters. The same pattern is used
      // by every `Evaluate*` method below, each returning an Unset value or false when resolution
      // fails.
      if (locus.ResolveToParameter(instance, out double u, out double v, out int index))
        return instance.Faces[index].PointAt(u, v);

      return Point3d.Unset;
    }

    public override Vector3d EvaluateNormal(Brep instance, SurfaceLocus locus)
    {
      if (locus.ResolveToParameter(instance, out double u, out double v, out int index))
        return instance.Faces[index].NormalAt(u, v);

      return Vector3d.Unset;
    }

    public override Plane EvaluateTangent(Brep instance, SurfaceLocus locus)
    {
      if (locus.ResolveToParameter(instance, out double u, out double v, out int index) &&
        instance.Faces[index].FrameAt(u, v, out Plane tangent))
      {
        return tangent;
      }

      return Plane.Unset;
    }

    public override bool EvaluateUV(Brep instance, SurfaceLocus locus, out Vector3d u, out Vector3d v)
    {
      if (locus.ResolveToParameter(instance, out double uu, out double vv, out int index))
      {
        instance.Faces[index].EvaluateUvDirections(new Point2d(uu, vv), out u, out v);
        return true;
      }
      u = Vector3d.Unset;
      v = Vector3d.Unset;
      return false;
    }

    public override bool EvaluateCurvature(Brep instance, SurfaceLocus locus, out SurfaceCurvature curvature)
    {
      if (locus.ResolveToParameter(instance, out double u, out double v, out int index))
      {
        curvature = instance.Faces[index].CurvatureAt(u, v);
        return true;
      }

      curvature = null;
      return false;
    }

    /// <summary>
    /// Produces one single-face brep per face, in face order. For example, a six-face box gives six
    /// breps.
    /// </summary>
    public override object[] Explode(Brep instance)
    {
      var breps = new Brep[instance.Faces.Count];
      for (var f = 0; f < instance.Faces.Count; f++)
        breps[f] = instance.Faces[f].ToBrep();
      return breps;
    }

    public override object[] Slice(Brep instance, Plane plane, double tolerance)
    {
      // Only the intersection curves are returned; any isolated intersection points are discarded.
      Intersection.BrepPlane(instance, plane, tolerance, out var curves, out _);
      return curves;
    }

    public override object FlipDirection(Brep instance)
    {
      // Open breps are duplicated before flipping, so the caller's instance keeps its orientation.
      if (instance.IsSolid) // Reverting a solid brep causes the inside and outside to swap.
        return null;

      instance = instance.DuplicateBrep();
      instance.Flip();
      return instance;
    }
  }

  public sealed class BrepTypeAssistant : TypeAssistant<Brep>
  {
    public BrepTypeAssistant() : base("B-Rep") { }

    public override IIcon Icon { get; } = StandardIcons.Parameters.Surface;

    /// <summary>
    /// Nulls sort first, then breps whose area cannot be computed, which compare as equal to each
    /// other.
    /// </summary>
    public override int Sort(Brep a, Brep b)
    {
      if (a == b)
        return 0;
      else if (a is null)
        return -1;
      else if (b is null)
        return 1;

      // Breps whose mass properties fail still compare. Because `false.CompareTo(true)` is -1, a
      // brep without area sorts before one with area. Two such breps compare equal.
      var hasA = Area(a, out var a0);
      var hasB = Area(b, out var a1);
      if (hasA && hasB)
        return a0.CompareTo(a1);
      else
        return hasA.CompareTo(hasB);
    }

    public override bool Same(Brep a, Brep b)
    {
      if (a == b)
        return true;
      else if (a is null || b is null)
        return false;

      // Equality rests on a checksum of the brep data with seed 0; two distinct objects with equal
      // checksums count as the same.
      var d0 = a.DataCRC(0);
      var d1 = b.DataCRC(0);
      return d0 == d1;
    }

    public override Prose.Text Text(Brep instance)
    {
      // Compute can return null for a degenerate Brep; the area then reads as zero.
      var area = AreaMassProperties.Compute(instance)?.Area ?? 0.0;
      var box = instance.GetBoundingBox(true);
      return Prose.Text.Create("area:", area, " min:", box.Min, " max:", box.Max, " n: ", instance.Faces.Count);
    }

    public override Brep Copy(Brep instance)
    {
      return instance.DuplicateBrep();
    }

    public override LinkResult Link(Data.Pear<Brep> existing, out Data.IPear relinked, RhinoDoc document)
    {
      // Only values carrying a Rhino reference id can be relinked; all others fail and keep the
      // existing value.
      if (existing.Meta.HasReferenceId(out Guid refId))
      {
        var rhObject = document.Objects.FindId(refId);
        if (rhObject is null)
        {
          relinked = existing;
          return LinkResult.Failed;
        }

        object replace = null;
        // A stored index means the value referenced one face of a Rhino brep. That face is
        // duplicated when the index lies within the document brep's face range.
        if (existing.Meta.TryGet(StandardNames.Rhino.Index, out int faceIdx))
        {
          if (rhObject.Geometry is Brep brep && faceIdx >= 0 && faceIdx < brep.Faces.Count)
            replace = brep.Faces[faceIdx].DuplicateFace(true);
        }

        // Metadata is rebuilt from the Rhino object's user strings before the unchanged check, so
        // changed attributes also count as a change.
        var meta = RelinkMetaDataFromUserStrings(existing.Meta, rhObject.Attributes, true);
        if (replace is null)
        {
          if (Relinking.IsUnchanged(existing.Item, existing.Meta, rhObject.Geometry, meta))
          {
            relinked = existing;
            return LinkResult.Unchanged;
          }

          // Without a face match, the whole document geometry is converted into a surface-type
          // value. Conversion that yields null marks the link as failed.
          replace = SurfaceTypeAssistant.ToGrasshopperSurfaceType(rhObject?.Geometry);
          if (rhObject is null || replace is null)
          {
            relinked = existing;
            return LinkResult.Failed;
          }
        }

        relinked = Data.Garden.Pear(replace, meta);
        return LinkResult.Relinked;
      }

      relinked = existing;
      return LinkResult.Failed;
    }

    public override bool Write(GrasshopperIO.IWriter writer, GrasshopperIO.Name location, Brep instance)
    {
      writer.CommonObject(location, instance);
      return true;
    }

    public override bool Read(GrasshopperIO.IReader reader, GrasshopperIO.Name location, out Brep instance)
    {
      if (reader.HasItem(location))
      {
        // Stored data that does not read back as a `Brep` makes `Read` return false.
        instance = reader.CommonObject(location) as Brep;
        return instance is not null;
      }

      instance = null;
      return false;
    }

    public override bool Test(Brep instance, out string invalidReason)
    {
      var sentence = new UI.Sentence();
      // `Validity.Describe` adds one entry per problem found. An empty sentence therefore means
      // valid, and the sentence text becomes the reason.
      Validity.Describe(sentence, instance);
      invalidReason = sentence;
      return sentence.Count == 0;
    }

    public override string DescribePrimary(Data.Pear<Brep> pear)
    {
      if (pear is null)
        return null;

      // A single untrimmed face is described by the surface assistant, so it reads exactly as a
      // plain surface would. A trimmed single face falls through and is labelled "surface".
      if (pear.Item.Faces.Count == 1 && pear.Item.Faces[0].IsSurface)
      {
        var surfaceAssistant = TypeAssistantServer.FindByType(typeof(Surface));
        if (surfaceAssistant is not null)
          return surfaceAssistant.DescribePrimary(Data.Garden.Pear<Surface>(pear.Item.Faces[0], pear.Meta));
      }
      return SurfaceTypeAssistant.FormatSurfaceDescription(pear.Item.Faces.Count == 1 ? "surface" : "polysurface", pear.Item.IsSolid, pear.Item.Faces.Count, pear.Item.Edges.Count);
    }

    public override string DescribeSecondary(Data.Pear<Brep> pear)
    {
      // A referenced value is reported as "referenced" even if it is also invalid.
      if (Data.Pear.HasMeta(pear) && pear.Meta.HasReferenceId())
        return "referenced";
      else if (!pear.Item.IsValid)
        return "invalid";

      return null;
    }

    public override IEnumerable<GeometryBase> ToGeometry(Data.Pear<Brep> pear)
    {
      if (pear.Item.IsValid)
        yield return pear.Item;
    }

    public override void Draw(Data.Pear<Brep> pear, Display.DisplayBag bag)
    {
      bag.AddBrep(pear);
    }

    public override bool Area(Brep instance, out double area)
    {
      var amp = AreaMassProperties.Compute(instance);
      if (amp is null)
      {
        area = 0.0;
        return false;
      }

      area = amp.Area;
      return true;
    }

    public override bool Volume(Brep instance, out double volume)
    {
      var vmp = VolumeMassProperties.Compute(instance);
      if (vmp is null)
      {
        volume = 0.0;
        return false;
      }

      volume = vmp.Volume;
      return true;
    }

    public override BoundingBox BoundingBox(Brep instance)
    {
      return instance.GetBoundingBox(true);
    }

    public override BoundingBox TransformBox(Brep instance, Transform transformation)
    {
      return instance.GetBoundingBox(transformation);
    }

    public override bool ClosestPoint(Brep instance, Point3d locus, out Point3d site)
    {
      site = instance.ClosestPoint(locus);
      return site.IsValid;
    }

    public override bool FurthestPoint(Brep instance, Point3d locus, out Point3d site)
    {
      // Finds the brep point nearest to a locus pushed far away from the bounding box, which
      // stands in for the point furthest from `locus`.
      return ClosestPoint(instance, DistantLocus(instance.GetBoundingBox(true), locus), out site);
    }

    public override object Transform(Brep instance, Transform matrix)
    {
      var rc = instance.DuplicateBrep();
      rc.Transform(matrix);
      // A negative determinant means the matrix mirrors the geometry, which turns faces inside
      // out; flipping keeps the original orientation.
      if (matrix.Determinant < 0)
        rc.Flip();
      return rc;
    }

    public override object Deform(Brep instance, SpaceMorph morph)
    {
      var rc = instance.DuplicateBrep();
      morph.Morph(rc);

      // A morph can invert a solid. If the result's orientation is the opposite of the input's
      // (Inward vs Outward), flipping restores it. Other orientations are left alone.
      var orientation = instance.SolidOrientation;
      switch (orientation)
      {
        case BrepSolidOrientation.Inward when rc.SolidOrientation == BrepSolidOrientation.Outward:
        case BrepSolidOrientation.Outward when rc.SolidOrientation == BrepSolidOrientation.Inward:
          rc.Flip();
          break;
      }

      return rc;
    }
  }
}
