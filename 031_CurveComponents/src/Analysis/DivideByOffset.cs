/*
 * Places points at arc-length offsets measured from the start of a curve, or from its end when an
 * offset is negative. It can add the domain start and end, then sorts all parameters and outputs
 * points, tangents and loci through DivideByLength.ParametersToOutput.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace CurveComponents.Analysis
{
  [IoId("00000000-ada7-49cb-a0d0-8562f4792673")]
  [Author("ObleDor")]
  public sealed class DivideByOffset : Component
  {
    public DivideByOffset()
    : base(new Nomen("Divide By Offset", "Place points on a curve at lengths specified from either the start or the end of the curve.", "Curve", "Fragment", 2, Rank.Normal))
    {
    }

    public DivideByOffset(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      object defCurve = new Line(0, 0, 0, 10, 10, 0);
      inputs.AddCurve("Curve", "Cr", "Curve to divide.", Access.Item, Requirement.MustExist).Set(new object[] { defCurve });
      inputs.AddNumber("Offsets", "Of", "Division offsets. Negative values are offsets from the end of the curve.", Access.Twig).Set(new double[] { 1, 2, 3, -1.5, -1, -0.5 });
      inputs.AddBoolean("Include Start", "Is", "Create a division at the start of the curve.",
        ("Include", "Include the very start of the curve."),
        ("Exclude", "Exclude the very start of the curve.")
        ).Set(new bool[] { true });
      inputs.AddBoolean("Include End", "Ie", "Create a division at the end of the curve.",
        ("Include", "Include the very end of the curve."),
        ("Exclude", "Exclude the very end of the curve.")
        ).Set(new bool[] { true });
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
      access.GetTwig(1, out Twig<double> offsetsTwig);
      access.GetItem(2, out bool includeStart);
      access.GetItem(3, out bool includeEnd);
      // Null entries in the offsets twig are dropped.
      var offsets = offsetsTwig.NonNullItems.ToArray();

      var length = curveAssistant.GetLength(curve);
      var domain = curveAssistant.GetDomain(curve);
      // A NaN or non-positive length stops processing with an error, because negative offsets are
      // measured back from this length.
      if (double.IsNaN(length) || length <= 0)
      {
        access.AddError("Invalid Curve", "Curve must have a significantly positive length.");
        return;
      }

      // The capacity covers every offset plus the optional start and end entries.
      var parameterList = new List<double>(offsets.Length + (includeStart ? 1 : 0) + (includeEnd ? 1 : 0));
      foreach (var offset in offsets)
      {
        var realOffset = offset;
        // Negative offsets count back from the end: on a curve of length 10, -1.5 becomes 8.5 and
        // -0.5 becomes 9.5.
        if (realOffset < 0)
        {
          realOffset = length + realOffset;
        }

        // Offsets that fail to convert to a parameter are skipped without an error, so the output
        // can have fewer points than there are offsets.
        var conv = curveAssistant.ParameterAtLength(curve, realOffset, out double param);
        if (conv)
        {
          parameterList.Add(param);
        }
      }

      // The start and end are added only when no parameter equals them exactly, so an offset that
      // maps exactly to T0 or T1 does not create a duplicate.
      if (includeStart && !parameterList.Contains(domain.T0))
      {
        parameterList.Add(domain.T0);
      }

      if (includeEnd && !parameterList.Contains(domain.T1))
      {
        parameterList.Add(domain.T1);
      }

      // Sorting puts the points in curve order whatever the offset order. For the default line of
      // length about 14.14, the offsets -1.5, -1 and -0.5 map to about 12.6, 13.1 and 13.6, so
      // they come after 1, 2 and 3.
      parameterList.Sort();

      DivideByLength.ParametersToOutput(curve, curveAssistant, parameterList.ToArray(), out Point3d[] points, out Vector3d[] tangents, out MetaData[] anchors, out CurveLocus[] loci);

      access.SetTwig(0, points);
      access.SetTwig(1, tangents, anchors);
      access.SetTwig(2, loci);
    }
  }
}
