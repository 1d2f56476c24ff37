/*
 * Fits a NURBS surface to an open mesh with Grasshopper2's Bert.FitSurface. Process reads the
 * mesh, up to four optional corners, two control-point counts clamped to 4..24, and a weighting
 * choice. When any corner is missing, NakedCorners.PlaceCorners fills the gaps on the mesh
 * boundary, or the solve stops with an error. Messages gathered by the fitter are passed to the
 * component before the surface is output.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
namespace SurfaceComponents.Freeform;

[Author("ZalriTix")]
[IoId("00000000-15a7-4787-9524-d0e7f0c62a04")]
public sealed class SurfaceFromMesh : Component
{
  public SurfaceFromMesh()
    : base(new Nomen("Surface From Mesh", "Fit a NURBS surface to an open mesh with a single boundary loop.", "Surface", "Freeform", 1, Rank.Vital))
  {
  }

  public SurfaceFromMesh(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddMesh("Mesh", "Ms", "Open mesh with exactly one boundary loop.", Access.Item, Requirement.MustExist);
    inputs.AddPoint("Corner A", "Pa", "Optional first surface corner.", Access.Item, Requirement.MayBeMissing);
    inputs.AddPoint("Corner B", "Pb", "Optional second surface corner.", Access.Item, Requirement.MayBeMissing);
    inputs.AddPoint("Corner C", "Pc", "Optional third surface corner.", Access.Item, Requirement.MayBeMissing);
    inputs.AddPoint("Corner D", "Pd", "Optional fourth surface corner.", Access.Item, Requirement.MayBeMissing);
    // The 4 and 24 given to UiInteger match the bounds that RectifyDomain enforces in Process.
    inputs.AddInteger("U Count", "Nu", "Number of control points in the U direction.", new UiInteger(6, 4, 24), Access.Item, Requirement.MustExist);
    inputs.AddInteger("V Count", "Nv", "Number of control points in the V direction.", new UiInteger(6, 4, 24), Access.Item, Requirement.MustExist);
    // Only the Angular choice matters downstream, because it becomes a true/false flag for the
    // fitter.
    inputs.AddEnum<BertWeighting>("Method", "Mt", "Weighting method used to fit the mesh.", BertWeighting.Angular, Access.Item, Requirement.MustExist);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddSurface("Surface", "Sf", "Fitted NURBS surface.", Access.Item);
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItem<Mesh>(0, out Mesh mesh);
    // These flags record which corners arrived, so that only the missing ones are placed.
    bool hasA = access.GetItem<Point3d>(1, out var cornerA);
    bool hasB = access.GetItem<Point3d>(2, out var cornerB);
    bool hasC = access.GetItem<Point3d>(3, out var cornerC);
    bool hasD = access.GetItem<Point3d>(4, out var cornerD);
    access.GetItem<int>(5, out int uCount);
    access.GetItem<int>(6, out int vCount);
    access.GetItem<BertWeighting>(7, out BertWeighting weighting);
    // Passing by ref lets RectifyDomain adjust the count in place against the 4 to 24 range.
    access.RectifyDomain(ref uCount, new ValueTuple<int, int>(4, 24), "U count");
    access.RectifyDomain(ref vCount, new ValueTuple<int, int>(4, 24), "V count");
    // With all four corners supplied, placement is skipped and the inputs go straight to the
    // fitter.
    if (!hasA || !hasB || !hasC || !hasD)
    {
      // Present corners become values and absent ones become null, so PlaceCorners can tell which
      // to fill.
      Point3d? optionalA = hasA ? new Point3d?(cornerA) : new Point3d?();
      Point3d? optionalB = hasB ? new Point3d?(cornerB) : new Point3d?();
      Point3d? optionalC = hasC ? new Point3d?(cornerC) : new Point3d?();
      Point3d? optionalD = hasD ? new Point3d?(cornerD) : new Point3d?();
      // On failure the solve returns before any output is set.
      if (!NakedCorners.PlaceCorners(mesh, ref optionalA, ref optionalB, ref optionalC, ref optionalD))
      {
        access.AddError("Corner Placement Failed", "The missing corners could not be placed on the mesh boundary.");
        return;
      }
      // Reading .Value on all four relies on a successful PlaceCorners having filled every null.
      cornerA = optionalA.Value;
      cornerB = optionalB.Value;
      cornerC = optionalC.Value;
      cornerD = optionalD.Value;
    }
    // The fitter appends its diagnostics to this list, and they are forwarded one by one below.
    List<Grasshopper2.Doc.Message> messages = new List<Grasshopper2.Doc.Message>();
    // Any weighting other than Angular passes false.
    Rhino.Geometry.NurbsSurface nurbsSurface = Grasshopper2.Geometry.Surface.Bert.FitSurface(mesh, cornerA, cornerB, cornerC, cornerD, uCount, vCount, weighting == BertWeighting.Angular, messages);
    foreach (Grasshopper2.Doc.Message message in messages)
      access.AddMessage(message);
    access.SetItem(0, nurbsSurface);
  }
}
