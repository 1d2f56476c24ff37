/*
 * Measures a curve's arc length from its start to a given locus, and from that locus to its end.
 * The locus is resolved to a curve parameter through the curve assistant. The length up to that
 * parameter gives the first output, and the total length minus it gives the second. Each failure
 * adds an error and returns before any output is set.
 */
using System;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino;
using Rhino.Geometry;
using GrasshopperIO;

namespace CurveComponents.Freeform;

/// <summary>
/// Returns the length of a curve up to a certain locus.
/// Returns also the length from that locus to the end of the curve.
/// </summary>
[IoId("BC65123E-7FF8-47A0-8CB6-10269002E543")]
[Author("LeeM")]
public sealed class LengthToLocus : Component
{
  /// <inheritdoc/>
  public LengthToLocus() : base(new Nomen("Length To Locus", "Evaluate the length of a curve to a locus.", "Curve", "Analysis", 0, Rank.Important)) { }
  /// <inheritdoc/>
  public LengthToLocus(IReader reader) : base(reader) { }

  /// <inheritdoc/>
  protected override void AddInputs(InputAdder inputs)
  {
    // The default input is a three-segment polyline with legs of 5 units each, for a total length
    // of 15.
    var myLocus = new Polyline(new Point3d[] {
      Point3d.Origin,
      new Point3d(0, 5, 0),
      new Point3d(5, 5, 0),
      new Point3d(5, 5, 5) });

    inputs.AddCurve("Curve", "Cr", "Curve to measure.", Access.Item).Set(myLocus);
    inputs.AddCurveLocus("Locus", "Lc", "Locus at which the curve is evaluated.", Access.Item).Set(CurveLocus.FromRatio(0.5));
  }

  /// <inheritdoc/>
  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddNumber("Before Length", "Bl", "Length from the start of the curve to the locus.", Access.Item);
    outputs.AddNumber("After Length", "Al", "Length from the locus to the end of the curve.", Access.Item);
  }

  protected override void Process(IDataAccess  access)
  {
    access.GetItemWithCurveAssistant(0, out object curve, out ICurveAssistant data);
    access.GetItem(1, out CurveLocus locus);

    if (!locus.ResolveToParameter(curve, data, out var param))
    {
      // bad locus
      access.AddError("Invalid curve locus.", "Curve locus can not be resolved.");
      return;
    }

    if (!data.LengthAtParameter(curve, param, out var before))
    {
      access.AddError("Unable to evaluate curve length.", "Curve length evaluation failed for unknown reasons.");
      return;
    }

    var length = data.GetLength(curve);
    // Rejects NaN, infinite or negative totals; RhinoMath.IsValidDouble also rejects
    // RhinoMath.UnsetValue.
    if (!RhinoMath.IsValidDouble(length) || length < 0)
    {
      access.AddError("Invalid curve length.", "Curve total length is invalid.");
      return;
    }

    // Clamped at zero so that rounding which leaves before slightly above the total, e.g.
    // 15.0000001 against 15, yields 0 rather than a small negative.
    var after = Math.Max(0, length - before);

    access.SetItem(0, before);
    access.SetItem(1, after);
  }
}
