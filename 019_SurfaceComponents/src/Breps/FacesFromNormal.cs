/*
 * Reports which faces of a surface, Brep or SubD have normals within an angular tolerance of a
 * given direction, optionally also accepting the opposite direction. SurfaceBroker.CastOrConvert
 * picks one of three branches by input type. Each branch applies the local IsParallel test, either
 * to a single normal or, through Matches, to every vertex normal of an analysis mesh. Faces that
 * pass are gathered into two lists whose entries correspond by position, and these become the two
 * output twigs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace SurfaceComponents.Breps
{
  /// <summary>
  /// Defines the faces from normal component.
  /// </summary>
  [IoId("00000000-4867-4df3-8511-0ec9dab3640b"), Author("ObleDor")]
  public sealed class FacesFromNormal : Component
  {
    #region (con/de)structors
    /// <inheritdoc />
    public FacesFromNormal()
      : base(new Nomen
             (
               "Faces From Normal",
               "Find all surface faces whose normal is parallel or anti-parallel with a given direction.",
               "Surface",
               "Topology",
               11,
               Rank.Normal, null
             ))
    {
    }

    /// <inheritdoc />
    public FacesFromNormal(IReader reader)
      : base(reader)
    {
    }
    #endregion

    #region inputs/outputs
    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      // The default is a 5 by 3 by 2 box centred on z = 0, so with the default Z direction and the
      // bidirectional flag on, its top and bottom faces match.
      inputs.AddSurface("Surface", "Sf", "Surface for face search.")
        .Set(new Box(Plane.WorldXY, new Interval(0.0, 5.0), new Interval(0.0, 3.0),
          new Interval(-1.0, 1.0)));

      inputs.AddVector("Direction", "Dr", "Direction to compare to.")
        .Set(Vector3d.ZAxis);

      inputs.AddBoolean("Bidirectional", "Bd", "If true, find both parallel and anti-parallel faces.")
        .Set(true);

      inputs.AddAngle("Angular Tolerance", "An", "Allowed angular deviation between the face normal and the given direction.")
        .Set(Angle.FromDegrees(1.0));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      // Both outputs are lists whose entries correspond by position: the nth index belongs to the
      // nth face.
      outputs.AddSurface("Faces", "Fc", "Found face surfaces.", Access.Twig);
      outputs.AddInteger("Face indices", "Ix", "Found face indices.", Access.Twig);
    }
    #endregion

    #region process
    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object geo);
      access.GetItem(1, out Vector3d n);
      access.GetItem(2, out bool bidirectional);
      access.GetItem(3, out Angle angle);

      // VectorAngle below returns radians in the range 0 to π, so the tolerance is compared in
      // radians too.
      double t = angle.Reduced.Radians;

      bool IsParallel(Vector3d u)
      {
        // A zero-length normal has no direction, so it is let through rather than rejecting the
        // whole face.
        if (u.IsZero)
          return true;

        double a = Vector3d.VectorAngle(n, u);

        // The comparison is strict. With a 1° tolerance (about 0.01745 rad), a normal 0.5° off
        // passes but one exactly 1° off fails.
        if (a < t)
          return true;

        // This handles the anti-parallel case. For example, a = 179.5° gives π − a = 0.5°, which
        // is under a 1° tolerance, so the normal passes only when bidirectional is true.
        if (bidirectional && Math.PI - a < t)
          return true;

        return false;
      }

      bool Matches(Mesh mesh)
      {
        // A null mesh, for instance when meshing fails, counts as no match.
        if (mesh is null)
          return false;

        // Every vertex normal must pass, and the first failure rejects the face. A mesh with no
        // normals skips the loop and counts as a match.
        foreach (var x in mesh.Normals)
          if (!IsParallel(x))
            return false;

        return true;
      }

      var faces = new List<object>();
      var indices = new List<int>();

      switch (SurfaceBroker.CastOrConvert(geo, out Surface surface, out Brep brep, out SubD subd))
      {
        case SurfaceLikeType.Surf:

          // A planar surface has one normal everywhere, so a single sample at the middle of its
          // domain replaces meshing.
          if (surface.IsPlanar())
          {
            if (IsParallel(surface.NormalAt(surface.Domain(0).Mid, surface.Domain(1).Mid)))
            {
              faces.Add(surface);
              // A lone surface is reported as face index 0.
              indices.Add(0);
            }
          }
          else if (Matches(surface.ToMeshSafe(MeshingParameters.DefaultAnalysisMesh)))
          {
            faces.Add(surface);
            indices.Add(0);
          }

          break;
        case SurfaceLikeType.Brep:

          // The loop takes meshes[i] as the mesh of face i. It is bounded by both counts so that a
          // length mismatch cannot index past either array.
          var meshes = brep.ToMeshSafe(MeshingParameters.DefaultAnalysisMesh, MeshType.Analysis);

          for (int i = 0; i < meshes.Length && i < brep.Faces.Count; i++)
          {
            if (Matches(meshes[i]))
            {
              var f = brep.Faces[i].DuplicateFace(true);

              faces.Add(f);
              // The face's own FaceIndex is reported, which ties the result back to the input
              // Brep.
              indices.Add(brep.Faces[i].FaceIndex);
            }
          }

          break;
        case SurfaceLikeType.SubD:

          // patchMeshes[i], patches.Duplicate(i) and patches.Ids[i] are all read with the same
          // index i.
          var patches = new SubDFacePatches(subd);
          var patchMeshes = patches.ToMeshes(MeshingParameters.DefaultAnalysisMesh);

          for (int i = 0; i < patchMeshes.Length; i++)
          {
            if (Matches(patchMeshes[i]))
            {
              var b = patches.Duplicate(i);

              faces.Add(b);
              indices.Add(patches.Ids[i]);
            }
          }
          break;
        case SurfaceLikeType.None:
          // This returns before either output is set, so nothing is written for unsupported input.
          access.AddError("Invalid Type", "This surface type is not supported.");
          return;
      }

      access.SetTwig(0, Garden.TwigFromList(faces));
      access.SetTwig(1, Garden.TwigFromList(indices));
    }
    #endregion
  }
}
