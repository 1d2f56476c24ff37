using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace CurveComponents.Analysis
{
  /// <summary>
  /// Gallery component for <see cref="Curve.InflectionPoints"/>.
  /// </summary>
  [IoId("00000000-5a41-4404-bf82-1108f3d7ce95")]
  [Author("ObleDor")]
  public sealed class InflectionPoints : Component
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="InflectionPoints"/> class.
    /// </summary>
    public InflectionPoints() : base(new Nomen("Inflection Points", "Find a curve's inflection points, where the curvature swaps sides.", "Curve", "Analysis", 2, Rank.Normal))
    {
    }

    /// <summary>
    /// Deserialising constructor. Do not use.
    /// </summary>
    public InflectionPoints(GrasshopperIO.IReader reader) : base(reader)
    {
    }

    /// <summary>
    /// Add inputs to the component.
    /// </summary>
    protected override void AddInputs(InputAdder inputs)
    {
      // Create a simple wavy control-point curve to show the output with default inputs
      var curve = Curve.CreateControlPointCurve(new[]
      {
          new Point3d(-2, -1, 0),
          new Point3d(-1,  2, 0),
          new Point3d( 0, -2, 0),
          new Point3d( 1,  1, 0),
          new Point3d( 2,  1, 0),
          new Point3d( 3, -1, 0),
      });
      inputs.AddCurve("Curve", "Cr", "Curve to examine.", Access.Item, Requirement.MustExist).Set(curve);
    }

    /// <summary>
    /// Add outputs to the component.
    /// </summary>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Inflection Points", "Pi", "Inflection points on curve.", Access.Twig);
      outputs.AddCurveLocus("Inflection Loci", "Li", "Loci of inflection points.", Access.Twig);
    }

    /// <summary>
    /// Process data. This happens when inputs are set and the component solution expires.
    /// </summary>
    protected override void Process(IDataAccess access)
    {
      // Retrieve input data.
      access.GetItemWithCurveAssistant(0, out var curve, out var assistant);
      // A null here means the value has no Rhino curve form, and no inflection analysis is
      // possible.
      var rcurve = assistant.ConvertToRhinoCurve(curve);
      if (rcurve is null)
      {
        access.AddError("Unknown curve type.", "Input data is not a known curve type.");
        return;
      }

      // Process.
      var pts = rcurve.InflectionPoints(out var pars);
      // Inflections are given as raw parameters, not ratios, so they are only meaningful on this
      // curve's domain.
      var loci = pars.Convert(t => CurveLocus.FromParameter(t));

      // Set output data
      access.SetTwig(0, pts);
      access.SetTwig(1, loci);
    }
  }
}
