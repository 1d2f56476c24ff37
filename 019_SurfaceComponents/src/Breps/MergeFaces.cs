/*
 * Merges adjacent coplanar faces of a brep input and reports face counts before and after. Process
 * first short-circuits Box, Sphere and Tube primitives with fixed counts, then converts other
 * shapes through SurfaceBroker. Only breps with more than one face are duplicated and passed to
 * Rhino's MergeCoplanarFaces, using the absolute and angular tolerance pins. When no merge
 * happens, the input goes out unchanged through the AssignDefaults helper.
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
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Rhino.Collections;
using Rhino.Geometry;

namespace SurfaceComponents.Breps
{
  [IoId("00000000-5c80-03f8-b180-5203a7c08fc8")]
  [Author("JohnDoe")]
  public sealed class MergeFaces : Component, IPinCushion
  {
    /// <summary>
    /// Both pins are read by Process through GetTolerance.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get
      {
        yield return AbsoluteTolerancePin.Id;
        yield return AngularTolerancePin.Id;
      }
    }

    public MergeFaces() : base (new Nomen("Merge Faces", "Merge all adjacent coplanar faces of a polysurface.", "Surface", "Modifier", 1, Rank.Normal)) { }
    public MergeFaces(IReader reader) : base(reader) { }

    #region Arguments
    protected override void AddInputs(InputAdder inputs)
    {
      // triangulated planar default
      Mesh pln = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1.0, 1.0), new Interval(-1.0, 1.0), 2, 2);
      // Splitting the 2x2 quad grid gives eight coplanar triangles, so the default brep has eight
      // faces to merge.
      pln.Faces.ConvertQuadsToTriangles();
      Brep box = Brep.CreateFromMesh(pln, true);

      var surface = inputs.AddSurface("Surface", "Sf", "Surface to simplify.", Access.Item);
      surface.Set(box);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Surface", "Sf", "Simplified surface.", Access.Item);

      outputs.AddInteger("Before Faces", "N0", "Number of faces before simplification.", Access.Item);
      outputs.AddInteger("After Faces", "N1", "Number of faces after simplification.", Access.Item);
    }
    #endregion

    protected override void Process(IDataAccess access)
    {
      object surface;

      // Passes the input through untouched and reports one count as both before and after. It
      // captures surface, which is assigned before any call.
      void AssignDefaults(int faceCount)
      {
        access.SetItem(0, surface);

        access.SetItem(1, faceCount);
        access.SetItem(2, faceCount);
      }

      access.GetItem(0, out surface); // shape

      // primitives
      if (surface is Box)
      {
        AssignDefaults(6);
        return;
      }
      else if (surface is Sphere)
      {
        AssignDefaults(1);
        return;
      }
          else if (surface is Tube tube)
      {
        // The face count comes from the profile; for example, a profile with 5 entries reports 4.
        AssignDefaults(tube.Profile.Count - 1);
        return;
      }

      SurfaceLikeType sf = SurfaceBroker.CastOrConvert(surface, out Surface _, out Brep brep, out SubD subD);
      switch (sf)
      {
        case (SurfaceLikeType.None):
          // No outputs are set after this error.
          access.AddError("Invalid Surface", "Unrecognised surface type.");
          break;
        case (SurfaceLikeType.Surf):
          AssignDefaults(1);
          break;
        case (SurfaceLikeType.SubD):
          // A SubD gets an error but still outputs the input with its own face count.
          access.AddError("Incompatible Surface", "Coplanar SubD faces cannot be merged with this component.");
          AssignDefaults(subD.Faces.Count);
          break;
        case (SurfaceLikeType.Brep):
          if (brep.Faces.Count == 1)
          {
            AssignDefaults(1);
            return;
          }

          access.GetTolerance(out double linear);
          Angle angular = default;
          access.GetTolerance(out angular);

          // MergeCoplanarFaces changes the brep in place, so working on a duplicate leaves the
          // input brep intact.
          brep = brep.DuplicateBrep();
          int before = brep.Faces.Count;
          // The angular tolerance is passed in radians, taken from the Angle value.
          bool merged = brep.MergeCoplanarFaces(linear, angular.Radians);

          if (!merged)
          {
            // The count here is read from the duplicate after the attempt.
            AssignDefaults(brep.Faces.Count);
            return;
          }

          int after = brep.Faces.Count;
          if (before == after)
          {
            access.SetItem(0, surface);
            access.SetItem(1, 1);
            access.SetItem(2, 1);
            break;
          }

          // The merged duplicate goes out only when the face count changed; for example, a brep
          // going from 8 faces to 1 reports 8 and 1.
          access.SetItem(0, brep);
          access.SetItem(1, before);
          access.SetItem(2, after);
          break;
        default:
          break;
      }
    }
  }
}
