/*
 * Splits the first face of a surface-like input with a set of curves and outputs each resulting
 * fragment as its own brep. Process converts the surface to a brep, then turns each usable input
 * curve into cutters on that face. A curve is pulled onto the face where possible, otherwise
 * replaced by its overlaps with the brep, and on a planar face it is first projected onto the
 * face's plane. If there are no input curves, or none yields a cutter, the original surface is
 * passed through as the single result. Only Faces[0] is split and output.
 */
using System;
using System.Collections.Generic;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;
using GrasshopperIO;

using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;


namespace IntersectComponents.Physical
{
  [IoId("00000000-72da-4b90-883c-b48bbfe768fa")]
  [Author("DevBeta")]
  public sealed class SurfaceSplit : Component, Grasshopper2.Parameters.IPinCushion
  {
    public SurfaceSplit()
      : base(new Nomen("Split With Curves", "Split a surface with a set of curves.", "Intersect", "Intersection", 5, Rank.Obscure, null)) { }
    public SurfaceSplit(GrasshopperIO.IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var surface = inputs.AddSurface("Surface", "Sf", "Surface to split.", Grasshopper2.Parameters.Access.Item);
      // The default circle has radius 4 at z=3, and since 3²+4²=5², it lies on the radius-5 sphere
      // and cuts it into two caps.
      surface.Set(new Sphere( Point3d.Origin, 5.0));

      var cutter = inputs.AddCurve("Curves", "Cr", "Curves used for splitting.", Grasshopper2.Parameters.Access.Twig);
      cutter.Set(new Circle(new Point3d(0, 0, 3.0), Math.Sqrt(16)));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddSurface("Surfaces", "Sf", "Split surface fragments.", Grasshopper2.Parameters.Access.Twig);
    }

    IEnumerable<Guid> Grasshopper2.Parameters.IPinCushion.SupportedPins
    {
      get { yield return Grasshopper2.Parameters.Standard.AbsoluteTolerancePin.Id; }
    }

    protected override void Process(IDataAccess access)
    {
      // Grab inputs
      access.GetItemWithSurfaceAssistant(0, out var surface, out var assistant);
      access.GetTwig<Curve>(1, out var curves);

      access.GetTolerance(out double tolerance);
      access.RectifyNonNegative(ref tolerance, "tolerance");

      // Easy bail cases
      if (curves is null || curves.ItemCount == 0)
      {
        access.SetTwig(0, Garden.TwigFromOneValue(surface));
        return;
      }

      // Prepare the Brep
      var brep = assistant.ConvertToBrep(surface);
      // A failed or invalid conversion adds an error and sets no output.
      if (brep is null || !brep.IsValid)
      {
        access.AddError("Invalid Surface", "Surface could not be converted into a Rhino compliant type.");
        return;
      }

      // Cache distinction
      if (ReferenceEquals(surface,brep))
        brep = brep.DuplicateBrep();

      // Handle planar situation
      var planar = brep.Faces[0].TryGetPlane(out var plane, tolerance);

      // Prepare cutting curves
      var cut_curves = new List<Curve>();
      for (int i = 0; i < curves.LeafCount; i++)
      {
        // Null leaves, curves without a curve assistant and curves that fail conversion or
        // validation are skipped one at a time, without adding an error.
        if (curves.NullAt(i))
          continue;

        var assi = TypeAssistantServer.FindCurveAssistant(curves.ItemAt(i));
        if (assi is null)
          continue;

        var curve = assi.ConvertToRhinoCurve(curves.ItemAt(i));
        if (curve is null || !curve.IsValid)
          continue;

        if (planar)
        {
          // If we're dealing with a single planar surface, we can try to project
          // the cutter onto the plane to improve intersection accuracy
          var projected_curve = Curve.ProjectToPlane(curve, plane);
          if (!(projected_curve is null))
            curve = projected_curve;
        }

        // Pulling uses ten tolerances, e.g. 0.1 for tolerance 0.01. If nothing comes back, the
        // curve's overlaps with the brep from CurveBrep become the cutters instead, and the
        // crossing points from that call are not used.
        var parts = curve.PullToBrepFace(brep.Faces[0], 10 * tolerance);
        if (parts == null || parts.Length == 0)
          Intersection.CurveBrep(curve, brep, tolerance, out parts, out var cross_overlaps);

        if (!(parts is null) && parts.Length > 0)
          cut_curves.AddRange(parts);
      }
      // If every cutter was discarded, the surface passes through just as with empty curve input.
      if (cut_curves.Count == 0)
      {
        access.SetTwig(0, Garden.TwigFromOneValue(surface));
        return;
      }

      // Slice the stupid thing.
      var results = brep.Faces[0].Split(cut_curves, tolerance);
      if (results is null)
      {
        access.AddError("Split Failed", "Surface split operation failed for unknown reasons.");
        return;
      }

      var output_breps = new List<Brep>();
      // The false argument leaves out the face's meshes from each duplicate.
      for (int i = 0; i <= results.Faces.Count - 1; i++)
        output_breps.Add(results.Faces[i].DuplicateFace(false));

      access.SetTwig(0, Garden.TwigFromList(output_breps, null, null));
    }
  }
}
