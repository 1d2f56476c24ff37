/*
 * Splits a curve into consecutive segments whose arc lengths are in proportion to a list of
 * ratios. Process sums the ratios and scales them so they add up to the curve length. It walks a
 * running total to find each interior boundary parameter and fixes the first and last entries to
 * the domain ends. The result goes out through DivideByLength.ParametersToOutput.
 */
using System;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Analysis
{
  [IoId("00000000-30f4-47a7-986d-68cd5412beac")]
  [Author("ObleDor")]
  public sealed class DivideByRatio : Component
  {
    public DivideByRatio()
    : base(new Nomen("Divide By Ratio", "Place points on a curve at relative length intervals, scaled to match the curve.", "Curve", "Fragment", 2, Rank.Normal))
    {
    }

    public DivideByRatio(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      object defCurve = new Circle(Plane.WorldXY, 1);
      inputs.AddCurve("Curve", "Cr", "Curve to divide.", Access.Item, Requirement.MustExist).Set(new object[] { defCurve });
      inputs.AddNumber("Ratios", "Rs", "Ratios of segment lengths.", Access.Twig).Set(new double[] { 1.0, 2.0, 4.0, 8.0, 16.0, 32.0, 64.0 });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Points", "Pt", "Points at fragment transitions.", Access.Twig);
      outputs.AddVector("Tangents", "Tn", "Tangent vectors at fragment transitions.", Access.Twig);
      outputs.AddCurveLocus("Loci", "Lc", "Curve loci at fragment transitions.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curve, out var curveAssistant);
      access.GetTwig(1, out Twig<double> ratioTwig);
      // At least one ratio is required.
      access.VerifyTwigItemCount(ratioTwig, 1, int.MaxValue, "ratios", "The ratio list must contain at least one value.");

      // Null ratios are dropped before summing.
      var ratioList = ratioTwig.NonNullItems.ToArray();

      double fullRatio = 0;
      foreach (var ratio in ratioList)
        fullRatio += ratio;

      // The sum is the divisor for scale, so a near-zero sum is rejected. Negative ratios are
      // otherwise accepted as long as the total is non-zero.
      if (Math.Abs(fullRatio) < 1e-32)
      {
        access.AddError("Invalid ratio list.", "The total length of the ratios must be non-zero.");
        return;
      }

      var length = curveAssistant.GetLength(curve);
      var domain = curveAssistant.GetDomain(curve);
      if (double.IsNaN(length) || length <= 0)
      {
        access.AddError("Invalid Curve", "Curve must have a significantly positive length.");
        return;
      }

      // n ratios give n + 1 boundaries. Entries 0 and n are the domain ends, so only the n - 1
      // interior ones are computed below. Example: ratios 1, 2 and 4 on a curve of length 14 give
      // a sum of 7 and a scale of 2. The interior boundaries fall at lengths 2 and 6, giving
      // segments of 2, 4 and 8.
      var parameterList = new double[ratioList.Length + 1];
      parameterList[0] = domain.T0;
      parameterList[ratioList.Length] = domain.T1;
      double scale = length / fullRatio; // Scaled applied to the ratio values
      double runningTotal = 0;

      for (int i = 0; i < ratioList.Length - 1; i++) // -1 to calculate parameters between ratios (without the start and end parameters)
      {
        // The running total is the arc length from the start up to the end of ratio i.
        runningTotal += ratioList[i] * scale;
        var conv = curveAssistant.ParameterAtLength(curve, runningTotal, out var param);
        if (conv)
        {
          parameterList[i + 1] = param;
        }
      }

      DivideByLength.ParametersToOutput(curve, curveAssistant, parameterList, out Point3d[] points, out Vector3d[] tangents, out MetaData[] anchors, out CurveLocus[] loci);

      access.SetTwig(0, points);
      access.SetTwig(1, tangents, anchors);
      access.SetTwig(2, loci);
    }
  }
}
