/*
 * Filters faces of a surface, Brep or SubD by how far their analysis-mesh vertices stray from a
 * best-fit plane, compared against a lower and an upper limit. CastOrConvert selects a branch by
 * input type, and each branch passes meshes through the local Matches test. Matching faces and
 * their indices are collected into two lists whose entries correspond by position, and these form
 * the two output twigs. When the limits are reversed, the range becomes an exclusion band, as
 * described in Matches.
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
using Grasshopper2.UI;
using Rhino.Geometry;

namespace SurfaceComponents.Breps
{
  /// <summary>
  /// Defines the found faces component.
  /// </summary>
  [IoId("00000000-7807-42f0-8e28-e00d72407d72"), Author("ObleDor")]
  public sealed class FacesFromPlanarity : Component
  {
    #region (con/de)structors
    /// <inheritdoc />
    public FacesFromPlanarity()
      : base(new Nomen
             (
               "Faces From Planarity",
               "Find all surface faces whose planarities fall within a given deviation.",
               "Surface",
               "Topology",
               11,
               Rank.Normal, null
             ))
    {
    }

    /// <inheritdoc />
    public FacesFromPlanarity(IReader reader) 
      : base(reader)
    {
    }
    #endregion

    #region inputs/outputs
    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddSurface("Surface", "Sf", "Surface for face search.")
        .Set(new Box(Plane.WorldXY, new Interval(0.0, 5.0), new Interval(0.0, 3.0),
          new Interval(-1.0, 1.0)));

      // With the defaults of 0 and 1, any face whose largest vertex deviation lies between 0 and 1
      // model units matches.
      inputs.AddNumber("Lower Limit", "P-", "Lower limit of planarity deviation.")
        .Set(0.0);

      inputs.AddNumber("Upper Limit", "P+", "Upper limit of planarity deviation.")
        .Set(1.0);
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Faces", "Fc", "Found face surfaces. When the lower limit exceeds the upper limit, planarities that fall between the limits are omitted instead.", Access.Twig);
      outputs.AddInteger("Face indices", "Ix", "Found face indices. When the upper limit is smaller than the lower limit, planarities that fall between the limits are omitted instead.", Access.Twig);
    }
    #endregion

    #region process
    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object geo);
      access.GetItem(1, out double lower);
      access.GetItem(2, out double upper);
      
      bool Matches(Mesh mesh)
      {
        if (mesh is null)
          return false;

        // The plane is fitted to all mesh vertices. If fitting fails, the face is treated as not
        // matching.
        if (Plane.FitPlaneToPoints(mesh.Vertices.ToPoint3dArray(), out var plane) is PlaneFitResult.Failure)
          return false;

        // Only max, the largest absolute vertex distance, feeds the tests below. If lower equals
        // upper, the reversed branch runs, and since any value is either at most or at least the
        // same number, every face that gets a fitted plane matches.
        double min = double.PositiveInfinity;
        double max = double.NegativeInfinity;

        foreach (var v in mesh.Vertices)
        {
          // DistanceTo is signed by the side of the plane, so the absolute value is taken to
          // measure deviation regardless of side.
          double d = Math.Abs(plane.DistanceTo(v));

          min = Math.Min(min, d);
          max = Math.Max(max, d);
        }

        // In a normal range the largest vertex deviation must lie within [lower, upper]; for example,
        // limits 0 and 1 with deviations 0.2 to 0.8 match.
        if (lower < upper)
          return max >= lower && max <= upper;

        // With reversed limits the test becomes an exclusion: a face passes if the largest deviation
        // is at most upper or at least lower. For example, upper 1 and lower 3 keep 0 to 0.5
        // and 4 to 5, but reject 0.5 to 2.
        return max <= upper || max >= lower;
      }

      var faces = new List<object>();
      var indices = new List<int>();

      switch (SurfaceBroker.CastOrConvert(geo, out Surface surface, out Brep brep, out SubD subd))
      {
        case SurfaceLikeType.Surf:

          // A planar surface is accepted without meshing only when the lower limit is effectively
          // zero. Otherwise, and for curved surfaces, the mesh test decides.
          if ((surface.IsPlanar() && lower < 1E-06) ||
              Matches(surface.ToMeshSafe(MeshingParameters.DefaultAnalysisMesh)))
          {
            faces.Add(surface);
            // A lone surface is reported as face index 0.
            indices.Add(0);
          }

          break;
        case SurfaceLikeType.Brep:

          // The loop takes meshes[i] as the mesh of face i. It stops at the shorter of the two
          // counts.
          var meshes = brep.ToMeshSafe(MeshingParameters.DefaultAnalysisMesh, MeshType.Analysis);

          for (int i = 0; i < meshes.Length && i < brep.Faces.Count; i++)
          {
            if (Matches(meshes[i]))
            {
              // The matched face is copied into a Brep of its own for output. Its index comes from
              // FaceIndex.
              var f = brep.Faces[i].DuplicateFace(true);

              faces.Add(f);
              indices.Add(brep.Faces[i].FaceIndex);
            }
          }

          break;
        case SurfaceLikeType.SubD:

          // The patch mesh, the duplicate and the id are all read with the same index i.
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
          // This returns before any output is set.
          access.AddError("Invalid Type", "This surface type is not supported.");
          return;
      }

      // The two twigs hold entries that correspond by position.
      access.SetTwig(0, Garden.TwigFromList(faces));
      access.SetTwig(1, Garden.TwigFromList(indices));
    }
    #endregion
  }
}
