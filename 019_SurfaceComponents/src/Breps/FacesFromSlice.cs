/*
 * Finds the faces of a surface, Brep or SubD cut by an infinite plane, using the absolute
 * tolerance from the advertised pin. Every branch runs Intersection.BrepPlane on a Brep: the
 * converted surface, a per-face copy, or a per-patch copy. A face counts when the call succeeds
 * and returns at least one curve or point. For Brep and SubD input, the copy that was tested is
 * the same object sent to the output, paired by position with its index.
 */
using System;
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace SurfaceComponents.Breps
{
  /// <summary>
  /// Defines the found faces component.
  /// </summary>
  [IoId("00000000-ebf9-4741-9cf7-ea0444e5f1a5"), Author("ObleDor")]
  public sealed class FacesFromSlice : Component, IPinCushion
  {
    #region (con/de)structors
    /// <inheritdoc />
    public FacesFromSlice()
      : base(new Nomen
             (
               "Faces From Slice",
               "Find all surface faces intersected by an infinite plane.",
               "Surface",
               "Topology",
               11,
               Rank.Normal, null
             ))
    {
    }
    
    /// <inheritdoc />
    public FacesFromSlice(IReader reader) 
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

      // The default XY plane cuts the default box halfway up, between z = −1 and z = 1, so it
      // crosses the four side faces and leaves the top and bottom faces untouched.
      inputs.AddPlane("Plane", "Pl", "Slicing plane.")
        .Set(Plane.WorldXY);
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
      access.GetItem(0, out object geo);
      access.GetItem(1, out Plane plane);
      access.GetTolerance(out double t);

      var faces = new List<object>();
      var indices = new List<int>();

      switch (SurfaceBroker.CastOrConvert(geo, out Surface surface, out Brep brep, out SubD subd))
      {
        case SurfaceLikeType.Surf:

          // BrepPlane takes a Brep, so the surface is converted first. The variables ok, curves
          // and points declared here share the switch's scope and are reassigned in the later
          // cases.
          bool ok = Intersection.BrepPlane(surface.ToBrep(), plane, t, out var curves, out var points);

          if (ok is false)
            break;

          // A successful call may still return nothing. The face counts only when it yields at
          // least one curve or point.
          if (curves.IsNullOrEmpty() && points.IsNullOrEmpty())
            break;

          faces.Add(surface);
          indices.Add(0);
          break;
        case SurfaceLikeType.Brep:
          
          foreach (var face in brep.Faces)
          {
            // Each face is copied into its own Brep so it can be sliced alone. That same copy is
            // then output, which avoids a second duplication.
            var move = face.DuplicateFace(true);
            
            ok = Intersection.BrepPlane(move, plane, t, out curves, out points);

            if (ok is false)
              continue;

            if (curves.IsNullOrEmpty() && points.IsNullOrEmpty())
              continue;

            faces.Add(move);
            // The index comes from FaceIndex, which ties the copy back to the input Brep.
            indices.Add(face.FaceIndex);
          }

          break;
        case SurfaceLikeType.SubD:

          var patches = new SubDFacePatches(subd);

          for (int i = 0; i < patches.Ids.Length; i++)
          {
            // Each patch is duplicated and sliced as a whole, and the duplicate is what is output.
            var move = patches.Duplicate(i);
            
            ok = Intersection.BrepPlane(move, plane, t, out curves, out points);

            if (ok is false)
              continue;

            if (curves.IsNullOrEmpty() && points.IsNullOrEmpty())
              continue;

            faces.Add(move);
            // The patch id is reported rather than the loop counter.
            indices.Add(patches.Ids[i]);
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
