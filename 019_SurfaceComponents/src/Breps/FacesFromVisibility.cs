/*
 * Picks which faces of a surface-like input count as visible from a view point, and outputs each
 * chosen face with its index. Process converts the input through SurfaceBroker. For breps and SubD
 * patch proxies it hands a brep to FindVisibleFaces, which meshes every face, joins the meshes
 * into one occluder and casts a ray from the view point through each mesh-face centre. Plain
 * surfaces skip the ray test. The absolute tolerance pin feeds the distance comparison in that
 * test.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace SurfaceComponents.Breps
{
  [IoId("00000000-eb97-4228-bb2d-43c5cd2527b8")]
  [Author("JaneDoe")]
  public sealed class FacesFromVisibility : Component, IPinCushion
  {
    public FacesFromVisibility() : base (new Nomen("Faces From Visibility", "Find all surface faces visible from a given vantage point.", "Surface", "Topology", 11, Rank.Normal)) { }
    
    public FacesFromVisibility(IReader reader) : base (reader) { }
    #region Arguments
    protected override void AddInputs(InputAdder inputs)
    {
      var surface = inputs.AddSurface("Surface", "Sf", "Surface for face search.", Access.Item);
      // The default box spans x 1..5, y -1..3 and z 1..2, so it sits apart from the default view
      // point at the origin.
      surface.Set(new Box(Plane.WorldXY, new Interval(1, 5), new Interval(-1, 3), new Interval(1, 2)));

      var point = inputs.AddPoint("View Point", "Pt", "Vantage point location.", Access.Item);
      point.Set(Point3d.Origin);
    }
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Faces", "Fc", "Found face surfaces.", Access.Twig);
      outputs.AddInteger("Face indices", "Ix", "Found face indices.", Access.Twig);
    }
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return AbsoluteTolerancePin.Id; }
    }
    #endregion
    
    /// <summary>
    /// Returns brep face indices in ascending order. A face is listed when, for at least one of its
    /// mesh-face centres, the ray either reaches the centre unblocked or hits the joined mesh no
    /// nearer than the centre minus the tolerance. The loop over that face stops at the first such
    /// centre.
    /// </summary>
    private static int[] FindVisibleFaces(Brep brep, Point3d viewpoint, double tolerance)
    {
      List<int> result = new List<int>();

      // generate meshes
      using (Mesh joined = new Mesh())
      {
        // The array is indexed by brep face index below, so it is expected to hold one entry per
        // face; null entries are skipped.
        Mesh[] faceMeshes = brep.ToMeshSafe(MeshingParameters.DefaultAnalysisMesh);
        foreach (Mesh mesh in faceMeshes)
        {
          if (mesh != null)
          {
            // The joined mesh holds every face, so any part of the brep can stop a ray, including
            // the face it targets.
            joined.Append(mesh);
          }
        }

        // collide a ray from the point of interest through face centres
        for (int i = 0; i < brep.Faces.Count; ++i)
        {
          Mesh mesh = faceMeshes[i];

          if (mesh != null)
          {
            bool failed = false;

            for (int j = 0; j < mesh.Faces.Count; ++j)
            {
              Point3d faceCenter = mesh.Faces.GetFaceCenter(j);
              // The direction is not normalised and its length equals the distance to the centre,
              // so ray parameter 1 lands exactly on the centre.
              Vector3d direction = faceCenter - viewpoint;
              Ray3d ray = new Ray3d(viewpoint, direction);
              // A negative result means the ray missed the joined mesh, and that centre leaves the
              // face undecided.
              double intersectionParameter = Rhino.Geometry.Intersect.Intersection.MeshRay(joined, ray);
    
              if (intersectionParameter >= 0)
              {
                // a parameter of 1 or more means nothing blocks the ray before it reaches the face centre.
                if (intersectionParameter >= 1)
                {
                  failed = true;
                  break;
                }
                else
                {
                  // otherwise the face is visible only if the hit point is not closer than the face centre.
                  Point3d hitPoint = ray.PointAt(intersectionParameter);
                  // Example: the centre is 10 units away and the tolerance is 0.01. A hit at 9.995
                  // passes (9.995 > 9.99) and marks the face, while a hit at 5 leaves this centre
                  // unmarked and the loop moves on to the next one.
                  if (viewpoint.DistanceTo(hitPoint) > viewpoint.DistanceTo(faceCenter) - tolerance)
                  {
                    failed = true;
                    break;
                  }
                }
              }
            }

            if (failed)
            {
              result.Add(i);
            }
          }
        }
      }

      return result.ToArray();
    }

    protected override void Process(IDataAccess access)
    {
      // input
      object surfLike;
      access.GetItem(0, out surfLike);

      Point3d viewPoint;
      access.GetItem(1, out viewPoint);

      double tol;
      access.GetTolerance(out tol);

      // output
      List<object> outSurfaces = new List<object>();
      List<int> outIndices = new List<int>();

      // flow
      Surface surface;
      Brep brep;
      SubD subd;
      SurfaceLikeType sf_type = SurfaceBroker.CastOrConvert(surfLike, out surface, out brep, out subd);

      switch(sf_type)
      {
        // A single surface is treated as one face with index 0, and no ray test runs.
        case(SurfaceLikeType.Surf):
          outSurfaces.Add(surface);
          outIndices.Add(0);
        break;
        case(SurfaceLikeType.Brep):
          int[] faceIndices = FindVisibleFaces(brep, viewPoint, tol);
          foreach(int ix in faceIndices)
          {
            // Each listed face becomes its own single-face brep, and the argument also asks for
            // the face's meshes to be copied.
            outSurfaces.Add(brep.Faces[ix].DuplicateFace(true));
            outIndices.Add(ix);
          }
        break;
        case(SurfaceLikeType.SubD):
          var facePatches = new SubDFacePatches(subd);
          var activeFaces = new bool[facePatches.Ids.Length];

          // The proxy brep's faces are tested one by one and then mapped back to SubD face groups.
          // A group is output once, even when several of its proxy faces are found.
          int[] subdFaceIds = FindVisibleFaces(facePatches.Proxy, viewPoint, tol);
          foreach(int id in subdFaceIds)
          {
            // Negative group indices are ignored.
            int idx = facePatches.GroupOf(id);
            if(idx >= 0)
              activeFaces[idx] = true;
          }

          // Groups come out in group order rather than in the order they were found, and Ids
          // supplies the reported index.
          for(int i = 0; i < activeFaces.Length; ++i)
          {
            if(activeFaces[i])
            {
              outSurfaces.Add(facePatches.Duplicate(i));
              outIndices.Add(facePatches.Ids[i]);
            }
          }
        break;
        case(SurfaceLikeType.None):
          // Returns before either output is set.
          access.AddError("Invalid Type", "This surface type is not supported.");
          return;
      }

      // output
      access.SetTwig(0, Garden.TwigFromList(outSurfaces, null, null));
      access.SetTwig(1, Garden.TwigFromList(outIndices, null, null));
    }
  }
}
