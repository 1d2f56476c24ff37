/*
 * Builds a two-rail sweep component that follows the same pattern as the single-rail version.
 * Sections may come as one item or a whole twig, both rails must convert to Rhino curves, and
 * optional rebuild and refit settings are reconciled before a mode is chosen. Preserve-height and
 * adjust-sections flags go directly to Brep.CreateFromSweep. No start or end points are used, and
 * the sweep is closed only when both rails are closed. Several result breps are joined; if more
 * than one remains, the first is output with an error.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Components = Grasshopper2.Components;
using IO = GrasshopperIO;
using OpenColor = Grasshopper2.Eto.Drawing.OpenColor;

namespace SurfaceComponents.Freeform
{
  [IO.IoId("00000000-f7c2-4ec5-abf4-9363910318b6")]
  [Author("JordanK")]
  public sealed class SweepFromRails : ModularComponent, IPinCushion
  {
    public SweepFromRails() : base(new Nomen("Sweep From Rails", "Create a surface by sweeping a shape curve over two rail curves.", "Surface", "Freeform", 6, Rank.Normal)) {}
    /// <summary>
    /// Restores a saved component by passing the reader to the base class.
    /// </summary>
    public SweepFromRails(IO.IReader reader) : base(reader){}

    /// <summary>
    /// The input order fixes the indices Process reads: 3 preserve height, 4 adjust sections, 5
    /// rebuild, 6 refit.
    /// </summary>
    protected override void AddInputs(Components.ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddCurve("Sections", "Sc", "Sweep section curves.");
      inputs.RegularAdder.AddCurve("Rail 1", "R1", "First sweep rail curve.");
      inputs.RegularAdder.AddCurve("Rail 2", "R2", "Second sweep rail curve.");
      const string shp = "Shape", prc = "Process";
      inputs.AddHiddenBoolean("Preserve Height", "Hg", "If true, sweep segments retain the height of the section curves rather than scale along with the rail separation.", shp, OpenColor.Lime5, Access.Item, Requirement.MustExist).Set(false);
      // Adjust Sections defaults to true, unlike the other boolean option.
      inputs.AddHiddenBoolean("Adjust Sections", "Aj", "If true, section curves are automatically sorted and modified just like the Rhino command does.", shp, OpenColor.Lime6, Access.Item, Requirement.MustExist).Set(true);
      inputs.AddHiddenInteger("Rebuild", "Rb", "Optional rebuild control point count. If omitted, the resulting surface will not be rebuild.", prc, OpenColor.Pink7, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenNumber("Refit", "Rf", "Optional refit tolerance. If omitted, the resulting surface will not be refitted.", prc, OpenColor.Pink8, Access.Item, Requirement.MayBeMissing);
      // Lets the sections input take a single curve or a whole twig.
      inputs[0].AccessVariability = AccessVariability.ItemsAndTwigs;
      const string icon = "__icon";
      inputs[ 3].CustomValues.Set(icon, "PreserveHeightOption");
      inputs[ 4].CustomValues.Set(icon, "AdjustSectionOption");
      inputs[ 5].CustomValues.Set(icon, "RebuildOption");
      inputs[ 6].CustomValues.Set(icon, "RefitOption");
    }

    protected override void AddOutputs(Components.ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddSurface("Sweep Surface", "Sf", "Sweep surface based on rails and section curves.");
    }

    /// <summary>
    /// Only the absolute tolerance pin is offered; Process reads it through GetTolerance.
    /// </summary>
    IEnumerable<Guid> IPinCushion.SupportedPins
    {
      get { yield return AbsoluteTolerancePin.Id; }
    }

    protected override void Process(Components.IDataAccess access)
    {
      //SHAPES
      IEnumerable<Curve> shape = null;
      // For any access other than item or twig, shape stays null.
      if(access.AccessIn(0) == Access.Item)
      {
        access.GetCurve(0, out var item);
        shape = new Curve[]{item.ToRhinoCurve()};
      }
      else if(access.AccessIn(0) == Access.Twig)
      {
        access.GetITwig(0, out var twig);
        // Null items are removed before conversion.
        shape = CurveBroker.ToRhinoCurves(twig.NonNullItems);
      }
      //RAIL 1
      access.GetCurve(1, out var rail1Input);
      var rail1 = rail1Input.ToRhinoCurve();
      // Each rail is checked as soon as it is read, so a bad first rail stops processing before
      // the second rail is read.
      if(rail1 is null) { access.AddError("Invalid Rail", "The first rail cannot be converted into a Rhino compliant curve."); return; }
      //RAIL 2
      access.GetCurve(2, out var rail2Input);
      var rail2 = rail2Input.ToRhinoCurve();
      if(rail2 is null) { access.AddError("Invalid Rail", "The second rail cannot be converted into a Rhino compliant curve."); return; }
      //REBUILD
      var rebuildSuccess = access.GetItem<int>(5, out var rebuildCount);
      //REFIT
      var refitSuccess = access.GetItem<double>(6, out var refitTol);
      // The flags and values may be changed by reference here, so the mode selection must follow
      // this call.
      LoftFromCurves.FixConflictingRefitAndRebuildOptions(access, ref rebuildSuccess, ref refitSuccess, ref rebuildCount, ref refitTol);
      //数学
      var rebuild = SweepRebuild.None;
      // Rebuild takes priority if both flags remain true.
      if(rebuildSuccess) { rebuild = SweepRebuild.Rebuild; }
      else if(refitSuccess) { rebuild = SweepRebuild.Refit; }
      access.GetItem<bool>(3, out var preserveHeight);
      access.GetItem<bool>(4, out var adjustSections);
      access.GetTolerance(out double tol);

      // Both point arguments are Point3d.Unset, so no start or end point is passed; closure
      // requires both rails to be closed, so one open rail gives an open sweep.
      var result = Brep.CreateFromSweep(rail1, rail2, shape, Point3d.Unset, Point3d.Unset, rail1.IsClosed && rail2.IsClosed, tol, rebuild, rebuildCount, refitTol, preserveHeight, adjustSections);
      if(result.IsNullOrEmpty()) { access.AddError("Sweep Failure", "The sweep surface could not be resolved given these rails and section curves."); return; }

      // Several result breps are joined at ten times the tolerance; for example, 0.01 becomes 0.1.
      if(result.Length > 1) {  result = Brep.JoinBreps(result, tol * 10.0); }
      if(result.Length == 1) { access.SetItem(0, result[0]); return; }

      // The first piece is still output alongside the error, so downstream components receive
      // geometry.
      access.AddError("Sweep failure.", "The sweep surface as resolved consists of multiple disjoint fragments, only the first of which is outputted.");
      access.SetItem(0, result[0]);
    }
  }
}
