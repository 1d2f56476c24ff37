/*
 * Splits one open curve into two pieces at a single locus. The curve's type assistant resolves the
 * locus to a curve parameter and also performs the split, so curve types other than Rhino curves
 * are handled without conversion. Closed curves are rejected before the locus is resolved.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

// ReSharper disable once CheckNamespace

namespace CurveComponents.Analysis
{
  /// <inheritdoc />
  [IoId("00000000-a967-4299-a1d5-dae969aea395")]
#pragma warning disable RSBP007 // Misplaced Author Attribute
  [Author("ObleDor")]
#pragma warning restore RSBP007 // Misplaced Author Attribute
  public sealed class SplitCurve : Component
  {
    /// <inheritdoc/>
    public SplitCurve()
      : base(new Nomen("Split Curve", "Split a curve at a given locus.", "Curve", "Fragment", 1, Rank.Normal))
    { }

    /// <inheritdoc/>
    public SplitCurve(IReader reader)
      : base(reader) { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      var curveP = inputs.AddCurve("Curve", "Cr", "Curve to split.");
      // The default input is a half circle of radius 3 (an arc spanning pi radians), which is open
      // and so can be split.
      curveP.Set(new Arc(new Circle(Plane.WorldXY, 3.0), Math.PI));
      curveP.Display = Grasshopper2.Doc.ObjectDisplay.Visible;

      var locusP = inputs.AddCurveLocus("Locus", "Lc", "Splitting locus.");
      locusP.Set(CurveLocus.FromRatio(0.5));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Before", "Bf", "Curve remainder before splitting locus.");

      outputs.AddCurve("After", "Af", "Curve remainder after splitting locus.");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curve, out var assistant);

      // Input operator always ensures a valid locus.
      access.GetItem(1, out CurveLocus locus);

      // A closed curve cut at one parameter gives a single piece across the seam rather than two.
      // The input therefore passes through unchanged on Before, and After is set to null.
      if (assistant.IsClosed(curve))
      {
        access.AddError("Closed Curve", "Closed curves cannot be split at a single locus.");
        access.SetItem(0, curve);
        access.SetItem(1, null);
        return;
      }

      if (!locus.ResolveToParameter(curve, assistant, out double split))
      {
        access.AddError("Invalid Locus", "Curve locus could not be resolved to a valid splitting parameter.");
        // Both outputs are left unset when the locus cannot be resolved.
        return;
      }

      assistant.Split(curve, split, out var crv1, out var crv2);

      access.SetItem(0, crv1);

      access.SetItem(1, crv2);
    }
  }
}
