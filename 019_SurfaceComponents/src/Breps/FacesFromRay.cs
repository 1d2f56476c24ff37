/*
 * Finds the faces of a surface, Brep or SubD hit by a line that is treated as infinite. Before
 * intersecting, the line is stretched through the geometry's bounding box. The absolute tolerance
 * from the advertised pin is used both as the padding unit and as the intersection tolerance.
 * Single surfaces use a curve-surface intersection, Brep faces are tested one by one, and a SubD
 * patch counts as hit when any of its proxy faces is hit. Hits go into two lists whose entries
 * correspond by position, and these form the outputs.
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
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace SurfaceComponents.Breps
{
  /// <summary>
  /// Defines the found faces component.
  /// </summary>
  [IoId("00000000-c157-4e52-a6ce-551296bdac2f"), Author("ObleDor")]
  public sealed class FacesFromRay : Component, IPinCushion
  {
    #region (con/de)structors
    /// <inheritdoc />
    public FacesFromRay()
      : base(new Nomen
             (
               "Faces From Ray",
               "Find all surface faces in the path of an infinite ray.",
               "Surface",
               "Topology",
               11,
               Rank.Normal, null
             ))
    {
    }

    /// <inheritdoc />
    public FacesFromRay(IReader reader) 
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

      // The default line runs along Z through the origin, which lies on the vertical edge of the
      // default box where its x = 0 and y = 0 sides meet.
      inputs.AddLine("Ray", "Ry", "Piercing ray.")
        .Set(new Line(0, 0, -10, 0, 0, 10));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Faces", "Fc", "Found face surfaces.", Access.Twig);
      outputs.AddInteger("Face indices", "Ix", "Found face indices.", Access.Twig);
    }

    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
      }
    }
    #endregion

    #region process
    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out object surfaceObject);
      access.GetItem(1, out Line line);
      access.GetTolerance(out double t);

      var faces = new List<object>();
      var indices = new List<int>();

      switch (SurfaceBroker.CastOrConvert(surfaceObject, out Surface surface, out Brep brep, out SubD subd))
      {
        case SurfaceLikeType.Surf:

          // Extending the line through the bounding box, with 10 × t of extra length, lets a short
          // input line reach all of the geometry, so it behaves like an infinite ray.
          line.ExtendThroughBox(surface.GetBoundingBox(false), 10.0*t);

          // The same tolerance t is passed for both the intersection and the overlap tolerance.
          var xs1 = Intersection.CurveSurface(new LineCurve(line), surface, t, t);

          // A null or empty event list means the line misses the surface.
          if (xs1 is null || xs1.Count <= 0)
            break;
         
          faces.Add(surface);
          indices.Add(0);
          break;
        case SurfaceLikeType.Brep:

          line.ExtendThroughBox(brep.GetBoundingBox(false), 10.0*t);

          foreach (var face in brep.Faces)
          {
            // A new LineCurve is built for each face from the already extended line.
            var ok = Intersection.CurveBrepFace(new LineCurve(line), face, t, out var curves, out var points);

            if (ok is false)
              continue;

            // A successful call can still find nothing. The face counts only when it yields at
            // least one curve or point.
            if (curves.IsNullOrEmpty() && points.IsNullOrEmpty())
              continue;

            faces.Add(face.DuplicateFace(true));
            indices.Add(face.FaceIndex);
          }

          break;
        case SurfaceLikeType.SubD:
          
          // The line is extended once through the whole SubD's box, so it spans every patch.
          line.ExtendThroughBox(subd.GetBoundingBox(false), 10.0*t);

          var patches = new SubDFacePatches(subd);

          for (int i = 0; i < patches.Ids.Length; i++)
          {
            // patches.Patches[i] holds indices into patches.Proxy.Faces, and the patch matches if
            // any one of those faces is hit.
            foreach (int j in patches.Patches[i])
            {
              var ok = Intersection.CurveBrepFace(new LineCurve(line), 
                patches.Proxy.Faces[j], t, out var curves, out var points);

              if (ok is false)
                continue;

              if (curves.IsNullOrEmpty() && points.IsNullOrEmpty())
                continue;

              faces.Add(patches.Duplicate(i));
              indices.Add(patches.Ids[i]);
              // Breaking after the first hit adds each patch at most once, even when several of
              // its faces are pierced.
              break;
            }
          }

          break;
        case SurfaceLikeType.None:
          // This returns before any output is set.
          access.AddError("Invalid Type", "This surface type is not supported.");
          return;
      }

      access.SetTwig(0, Garden.TwigFromList(faces));
      access.SetTwig(1, Garden.TwigFromList(indices));
    }
    #endregion
  }
}
