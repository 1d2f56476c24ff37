/*
 * Keeps the faces of a surface, Brep or SubD that touch any edge in a given list of edge indices.
 * The indices are gathered into a set, and each face's edges are checked against it. Matches go
 * into a face list and an index list, which the shared default case writes out. The SubD branch
 * collects the indices first and builds the face patches afterwards.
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
[IoId("00000000-7bde-47b8-9eda-010cf79cb5a7")]
public sealed class FacesFromEdges : Component {

  public FacesFromEdges() : base(new Nomen("Faces From Edges", "Find all surface faces adjacent to a given set of edges.", "Surface", "Topology", 30, Rank.Obscure)) { }
  public FacesFromEdges(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs) {
    inputs.AddSurface("Surface", "Sf", "Surface for face search.", Access.Item)
      .Set(new Box(Plane.WorldXY, new Interval(0.0, 5.0), new Interval(0.0, 3.0), new Interval(0.0, 1.0)));
    inputs.AddInteger("Edges", "Ed", "List of edge indices.", Access.Twig)
      .Set(0);
  }

  protected override void AddOutputs(OutputAdder outputs) {
    outputs.AddSurface("Faces", "Fc", "Found face surfaces.", Access.Twig);
    outputs.AddInteger("Face indices", "Ix", "Found face indices.", Access.Twig);
  }

  protected override void Process(IDataAccess access) {
    // Read inputs.
    access.GetItem(0, out object csf);
    access.GetTwig(1, out Twig<int> eds);

    // Store outputs.
    var srfs = new List<object>();
    var ixs = new List<int>();

    // The set drops nulls and duplicates, so listing an edge twice does not repeat a face.
    var hstEds = new HashSet<int>(eds.NonNullItems);

    switch (SurfaceBroker.CastOrConvert(csf, out var srf, out var brp, out var sub)) {
      case SurfaceLikeType.Surf:
        // A plain surface has four edges, numbered 0 to 3, and one face. Naming any of those edges
        // returns the whole surface as face 0.
        if (hstEds.Contains(0) || hstEds.Contains(1) || hstEds.Contains(2) || hstEds.Contains(3)) {
          srfs.Add(srf!);
          ixs.Add(0);
        }
        goto default;
      case SurfaceLikeType.Brep:
        foreach (var face in brp!.Faces) {
          var faceEds = face.AdjacentEdges();
          foreach (int faceEd in faceEds) {
            if (hstEds.Contains(faceEd)) {
              srfs.Add(face.DuplicateFace(true));
              ixs.Add(face.FaceIndex);
              // The break stops after the first shared edge, so a face touching several listed
              // edges is still added only once.
              break;
            }
          }
        }
        goto default;
      case SurfaceLikeType.SubD:
        foreach (var face in sub!.Faces) {
          for (int i = 0; i < face.EdgeCount; i++) {
            if (hstEds.Contains((int) face.EdgeAt(i).Id)) {
              ixs.Add((int) face.Id);
              break;
            }
          }
        }
        // Patches are built only when some face matched, so an empty result skips the patch work.
        if (ixs.Count > 0) {
          var patchesSub = new SubDFacePatches(sub!);
          foreach (int ix in ixs) {
            int patchIndex = patchesSub.IndexOf(ix);
            // When a face Id has no patch, a null entry is added so the face list stays aligned
            // with the index list.
            srfs.Add(patchIndex >= 0 ? patchesSub.Duplicate(patchIndex)! : null!);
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
