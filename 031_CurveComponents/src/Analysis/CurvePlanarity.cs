/*
 * Tests whether a curve lies in a plane within a tolerance and outputs the fitted plane. The
 * tolerance comes from the optional Tl input or, when that is empty, from the document tolerance
 * that the supported pin provides. The curve assistant reports a plane and a deviation, and the
 * boolean output is a comparison of that deviation against the tolerance.
 */
using System;
using System.Collections.Generic;

using GrasshopperIO;

using Rhino.Geometry;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI;

namespace CurveComponents.Analysis;

[IoId("00000000-4969-4145-8949-9daeb51291c8")]
[Author("ObleDor")]
public sealed class CurvePlanarity
  : Component
  , IPinCushion
{
  public CurvePlanarity()
    : base(new Nomen("Curve Planarity", "Determine the planarity of a curve.", "Curve", "Analysis", 3, Rank.Vital))
  {
  }

  public CurvePlanarity(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddCurve("Curve", "Cr", "Curve to examine.", Access.Item, Requirement.MustExist)
      .Set(new Circle(Plane.WorldZX, 1.0));

    inputs.AddNumber("Tolerance", "Tl", "Optional planarity tolerance. If omitted, the absolute tolerance pin is used.", new UiNumber(4, 0.0m, 0.0m, 0.1m), Access.Item, Requirement.MayBeMissing);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddBoolean("Planarity State", "Is", "True if the curve is planar.", Access.Item);
    outputs.AddPlane("Plane", "Pl", "Plane which approximates the curve.", Access.Item);
  }

  /// <summary>
  /// Declares the absolute tolerance pin as the single pin this component accepts.
  /// </summary>
  IEnumerable<Guid> IPinCushion.SupportedPins
  {
    get
    {
      yield return AbsoluteTolerancePin.Id;
    }
  }

  protected override void Process(IDataAccess access)
  {
    access.GetItemWithCurveAssistant(0, out var curve, out var curveAssistant);
    // GetItem returns false when the optional Tl input holds nothing, and only then is the
    // tolerance read from the document.
    if (!access.GetItem(1, out double tolerance))
    {
      access.GetTolerance(out tolerance);
    }

    // Planarity is decided by comparing the reported deviation with the chosen tolerance, so one
    // curve can pass or fail depending on that tolerance.
    curveAssistant.IsPlanar(curve, out var plane, out var planarDeviation);

    // The test uses <=, so a deviation of exactly 0.001 against a tolerance of 0.001 still counts
    // as planar. The plane is output whatever the result.
    access.SetItem(0, planarDeviation <= tolerance);
    access.SetItem(1, plane);
  }
}
