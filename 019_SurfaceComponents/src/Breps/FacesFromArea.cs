/*
 * Keeps the faces of a surface, Brep or SubD whose area lies within a range, or outside it when
 * the limits are reversed. Each face is made into a standalone shape and its area is computed with
 * AreaMassProperties. The local Matches rule then decides whether the face and its index are added
 * to paired lists, which the default case writes out.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;

namespace SurfaceComponents.Breps;

[Author("JaneDoe")]
[IoId("00000000-386a-41f9-8851-ee0d0fc51df3")]
public sealed class FacesFromArea : Component {

  public FacesFromArea() : base(new Nomen("Faces From Area", "Find all surface faces whose areas fall within a given range.", "Surface", "Topology", 11, Rank.Obscure)) { }
  public FacesFromArea(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs) {
    inputs.AddSurface("Surface", "Sf", "Surface for face search.", Access.Item)
      .Set(new Box(Plane.WorldXY, new Interval(0.0, 5.0), new Interval(0.0, 3.0), new Interval(0.0, 1.0)));
    inputs.AddNumber("Lower Limit", "A-", "Lower limit for area. When the lower limit exceeds the upper limit, areas that fall between the limits are omitted instead.", Access.Item)
      .Set(0.0);
    inputs.AddNumber("Upper Limit", "A+", "Upper limit for area. When the upper limit is smaller than the lower limit, areas that fall between the limits are omitted instead.", Access.Item)
      .Set(10.0);
  }

  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddSurface("Faces", "Fc", "Found face surfaces.", Access.Twig);
    outputs.AddInteger("Face indices", "Ix", "Found face indices.", Access.Twig);
  }

  protected override void Process(IDataAccess access) {
    // Read inputs.
    access.GetItem(0, out object csf);
    access.GetItem(1, out double L0);
    access.GetItem(2, out double L1);

    // Store outputs.
    var srfs = new List<object>();
    var ixs = new List<int>();

    // With limits of 0 and 10, a face of area 15 is rejected. With limits of 20 and 10, areas of
    // 20 or more or of 10 or less pass. Equal limits fall to the second return, where every area
    // meets at least one side, so all faces match.
    bool Matches(double area) {
      if (L0 < L1) {
        return area >= L0 && area <= L1;
      }
      return area >= L0 || area <= L1;
    }

    switch (SurfaceBroker.CastOrConvert(csf, out var srf, out var brp, out var sub)) {
      case SurfaceLikeType.Surf:
        // The four flags ask for the area only and skip first moments, second moments and product
        // moments.
        if (Matches(AreaMassProperties.Compute(srf, true, false, false, false)!.Area)) {
          // A plain surface counts as a single face with index 0.
          srfs.Add(srf!);
          ixs.Add(0);
        }
        goto default;
      case SurfaceLikeType.Brep:
        foreach (var face in brp!.Faces) {
          // Each face is duplicated into its own Brep, so its area is measured alone and the
          // output stands apart from the source shape.
          var brep = face.DuplicateFace(true);
          if (Matches(AreaMassProperties.Compute(brep, true, false, false, false)!.Area)) {
            srfs.Add(brep);
            ixs.Add(face.FaceIndex);
          }
        }
        goto default;
      case SurfaceLikeType.SubD:
        var patches = new SubDFacePatches(sub!);
        // SubD faces are handled as patches. The output index is the face Id taken from
        // patches.Ids, not the loop counter.
        for (int i = 0; i < patches.Ids.Length; i++) {
          var brep = patches.Duplicate(i);
          if (Matches(AreaMassProperties.Compute(brep, true, false, false, false)!.Area)) {
            srfs.Add(brep!);
            ixs.Add(patches.Ids[i]);
          }
        }
        goto default;

      case SurfaceLikeType.None:
        access.AddError("Invalid Type", "This surface type is not supported.");
        return;
      default:
        access.SetTwig(0, Garden.TwigFromList(srfs));
        access.SetTwig(1, Garden.TwigFromList(ixs));
        return;
    }
  }
}
