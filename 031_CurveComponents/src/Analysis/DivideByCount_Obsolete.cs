/*
 * Older divide-by-count component marked Obsolete. It reads only a curve and a count, divides the
 * curve into that many segments through the curve assistant, and passes the parameters straight to
 * DivideByLength.ParametersToOutput. It has no kink insertion and no start or end options.
 */
using System;
using Grasshopper2.Components;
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
  [IoId("00000000-4d74-421f-b07f-e31c4015c48f")]
  [Author("ObleDor")]
  [Obsolete]
  public sealed class DivideByCount_Obsolete : Component
  {
    public DivideByCount_Obsolete()
    : base(new Nomen("Divide By Count", "Place a number of equally spaced points on a curve.", "Curve", "Fragment", 2, Rank.Normal))
    {
    }

    public DivideByCount_Obsolete(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      object defCurve = new Circle(Plane.WorldXY, 1.0);
      inputs.AddCurve("Curve", "Cr", "Curve to divide.", Access.Item, Requirement.MustExist).Set(new object[] { defCurve });
      inputs.AddInteger("Count", "N", "Number of segments.", new UiInteger(10, 1, 1000));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Points", "Pt", "Points at fragment transitions.", Access.Twig);
      outputs.AddVector("Tangents", "Tn", "Tangent vectors at fragment transitions.", Access.Twig);
      outputs.AddCurveLocus("Loci", "Lc", "Curve loci at fragment transitions.", Access.Twig);

      // The tangents output is hidden in the viewport by default, as in DivideByCount.
      outputs[1].Display = Grasshopper2.Doc.ObjectDisplay.Hidden;
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curve, out var curveAssistant);
      access.GetItem(1, out int count);
      // count passes through RectifyPositive before the division.
      access.RectifyPositive(ref count, "count");

      var parameters = curveAssistant.DivideByCount(curve, count);
      DivideByLength.ParametersToOutput(curve, curveAssistant, parameters, out Point3d[] points, out Vector3d[] tangents, out MetaData[] meta, out CurveLocus[] loci);

      access.SetTwig(0, points);
      // Tangents are set together with the per-point anchor metadata built by the helper.
      access.SetTwig(1, tangents, meta);
      access.SetTwig(2, loci);
    }
  }
}
