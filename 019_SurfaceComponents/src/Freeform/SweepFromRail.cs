/*
 * Builds a single-rail sweep component: it declares the section curves and the rail as regular
 * inputs, plus hidden shape, point and process options. Process reads these inputs by index,
 * converts them to Rhino geometry and passes them in one call to Brep.CreateFromSweep. The sweep
 * uses a road-like frame only when a valid normal vector arrives; otherwise it is free-form. When
 * rebuild and refit are both given, LoftFromCurves reconciles them first, and rebuild then takes
 * priority. If the sweep returns several breps, they are joined at ten times the document
 * tolerance, and only the first remaining brep is output.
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
  [IO.IoId("00000000-ce11-4e12-a6b7-366a8fac4eca")]
  [Author("JordanK")]
  public sealed class SweepFromRail : ModularComponent, IPinCushion
  {
    public SweepFromRail() : base(new Nomen("Sweep From Rail", "Create a surface by sweeping a shape curve over a rail curve.", "Surface", "Freeform", 6, Rank.Normal)) {}
    /// <summary>
    /// Restores a saved component by passing the reader to the base class.
    /// </summary>
    public SweepFromRail(IO.IReader reader) : base(reader){}

    /// <summary>
    /// Inputs are added in a fixed order, so the indices used here and in Process (2 normal through
    /// 8 refit) depend on it; inserting an input shifts every later index.
    /// </summary>
    protected override void AddInputs(Components.ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddCurve("Sections", "Sc", "Sweep section curves.");
      inputs.RegularAdder.AddCurve("Rail", "Rl", "Sweep rail curve.");
      // Group names under which the hidden options are clustered.
      const string shp = "Shape", pt = "Points", prc = "Process";
      inputs.AddHiddenVector("Normal", "Nr", "Optional frame normal vector. When set, the sweep type is 'road-like' rather than 'free-form'.", shp, OpenColor.Lime5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenBoolean("Blend Global", "Gl", "If true, the blending between adjacent sections is .", shp, OpenColor.Lime6, Access.Item, Requirement.MustExist).Set(false);
      inputs.AddHiddenBoolean("Trim Miters", "Mi", "If true, miters due to kinks in the rail curve become trimmed surfaces.", shp, OpenColor.Lime7, Access.Item, Requirement.MustExist).Set(false);
      inputs.AddHiddenPoint("Start Point", "Pa", "Optional start point of lofted surface.", pt, OpenColor.Blue5, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenPoint("End Point", "Pb", "Optional end point of lofted surface.", pt, OpenColor.Blue6, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenInteger("Rebuild", "Rb", "Optional rebuild control point count. If omitted, the resulting surface will not be rebuild.", prc, OpenColor.Pink7, Access.Item, Requirement.MayBeMissing);
      inputs.AddHiddenNumber("Refit", "Rf", "Optional refit tolerance. If omitted, the resulting surface will not be refitted.", prc, OpenColor.Pink8, Access.Item, Requirement.MayBeMissing);

      // Sections arrive either as a single item or as a whole twig, which is why Process branches
      // on AccessIn(0).
      inputs[0].AccessVariability = AccessVariability.ItemsAndTwigs;
      const string icon = "__icon";
      inputs[ 2].CustomValues.Set(icon, "RoadLikeOption");
      inputs[ 3].CustomValues.Set(icon, "BlendGlobalOption");
      inputs[ 4].CustomValues.Set(icon, "TrimMiterOption");
      inputs[ 5].CustomValues.Set(icon, "StartPointOption");
      inputs[ 6].CustomValues.Set(icon, "EndPointOption");
      inputs[ 7].CustomValues.Set(icon, "RebuildOption");
      inputs[ 8].CustomValues.Set(icon, "RefitOption");
    }

    protected override void AddOutputs(Components.ModularOutputAdder outputs)
    {
      outputs.RegularAdder.AddSurface("Sweep Surface", "Sf", "Sweep surface based on rail and shape curves.");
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
        // Null items are dropped before conversion, so an empty or all-null twig yields an empty
        // shape list.
        shape = CurveBroker.ToRhinoCurves(twig.NonNullItems);
      }
      //RAIL
      access.GetCurve(1, out var railInput);
      var rail = railInput.ToRhinoCurve();
      // A rail that cannot be converted stops processing before any option is read.
      if(rail is null) { access.AddError($"The '{access.NameIn(1)}' input contains the wrong data.", "Sweep rails must be a recognised type of curve."); return; }
      //NORMAL I.E. ROAD-LIKE STATUS
      var normalSuccess = access.GetItem<Vector3d>(2, out var normal);
      // A vector that reads successfully but is invalid, such as an unset vector, counts as
      // absent, so the sweep stays free-form.
      if(!normal.IsValid) { normalSuccess = false;}
      //BLEND
      access.GetItem<bool>(3, out var blendGlobal);
      //MITER
      access.GetItem<bool>(4, out var trimMiters);
      //POINT1
      if(!access.GetItem<Point3d>(5, out var start)) { start = Point3d.Unset; }
      //POINT2
      if(!access.GetItem<Point3d>(6, out var end)) { end = Point3d.Unset; }
      //REBUILD
      var rebuildSuccess = access.GetItem<int>(7, out var rebuildCount);
      //REFIT
      var refitSuccess = access.GetItem<double>(8, out var refitTol);
      // This call may change both flags and both values by reference, so the mode choice below
      // must come after it.
      LoftFromCurves.FixConflictingRefitAndRebuildOptions(access, ref rebuildSuccess, ref refitSuccess, ref rebuildCount, ref refitTol);
      //数学
      access.GetTolerance(out double tol);
      // Rebuild is checked first, so if both flags are still true after reconciliation, rebuild
      // wins over refit.
      var rebuild = SweepRebuild.None;
      if(rebuildSuccess) { rebuild = SweepRebuild.Rebuild; }
      else if(refitSuccess) { rebuild = SweepRebuild.Refit; }

      // A closed rail gives a closed sweep; rebuildCount and refitTol are passed whatever mode was
      // chosen.
      var result = Brep.CreateFromSweep(rail, shape, start, end, normalSuccess? SweepFrame.Roadlike : SweepFrame.Freeform, normal, rail.IsClosed, blendGlobal? SweepBlend.Global : SweepBlend.Local, trimMiters? SweepMiter.Trimmed : SweepMiter.Untrimmed, tol, rebuild, rebuildCount, refitTol);
      if(result.IsNullOrEmpty()) { access.AddError("Sweep Failure", "The sweep surface could not be resolved given these rail and shape curves."); return; }

      // Pieces are joined with a looser tolerance; for example, a document tolerance of 0.01 joins
      // edges up to 0.1 apart.
      if(result.Length > 1) {  result = Brep.JoinBreps(result, tol * 10.0); }
      if(result.Length == 1) { access.SetItem(0, result[0]); return; }

      // If joining still leaves several pieces, for example 3, an error is raised but the first
      // piece is still output.
      access.AddError("Sweep failure.", "The sweep surface as resolved consists of multiple disjoint fragments, only the first of which is outputted.");
      access.SetItem(0, result[0]);
    }
  }
}
