/*
 * Places points on a curve at a fixed spacing computed by the curve assistant's DivideByDistance,
 * and can append the curve end. The static helpers on DivideByLength handle the partial last
 * segment and turn the parameters into points, tangents, anchor metadata and loci.
 */
using Grasshopper2.Components;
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
  [IoId("00000000-6ca1-4252-938f-1fffc8e37132")]
  [Author("ObleDor")]
  public sealed class DivideByDistance : Component
  {
    public DivideByDistance()
    : base(new Nomen("Divide By Distance", "Place points on a curve at constant distance intervals, as measured in 3D space.", "Curve", "Fragment", 2, Rank.Normal))
    {
    }

    public DivideByDistance(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      object defCurve = new Circle(Plane.WorldXY, 2);
      inputs.AddCurve("Curve", "Cr", "Curve to divide.", Access.Item, Requirement.MustExist).Set(new object[] { defCurve });
      // The default distance of 1 on the default circle of radius 2 gives several points.
      inputs.AddNumber("Distance", "Ds", "Distance between segment ends.").Set(new double[] { 1 });
      // Include Partial defaults to false, which is the Exclude choice.
      inputs.AddBoolean("Include Partial", "Pr", "Include the last segment if it is shorter than the specified distance.",
        ("Include", "Always include trailing segment."),
        ("Exclude", "Exclude the final segment if it is too short.")
        ).Set(new bool[] { false });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddPoint("Points", "Pt", "Points at fragment transitions.", Access.Twig);
      outputs.AddVector("Tangents", "Tn", "Tangent vectors at transitions.", Access.Twig);
      outputs.AddCurveLocus("Loci", "Lc", "Curve loci at transitions.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out var curve, out var curveAssistant);
      access.GetItem(1, out double distance);
      access.GetItem(2, out bool includePartial);

      // The distance is restricted to the range [1e-12, infinity) before it is used as the
      // spacing.
      access.RectifyDomain(ref distance, (1e-12, double.PositiveInfinity), "length");

      var parameters = curveAssistant.DivideByDistance(curve, distance);
      // When true, IncludeFinalSegment appends the domain end if the last division stops short of
      // it.
      if (includePartial)
        DivideByLength.IncludeFinalSegment(curve, curveAssistant, ref parameters);

      DivideByLength.ParametersToOutput(curve, curveAssistant, parameters, out Point3d[] points, out Vector3d[] tangents, out MetaData[] meta, out CurveLocus[] loci);

      access.SetTwig(0, points);
      access.SetTwig(1, tangents, meta);
      access.SetTwig(2, loci);
    }
  }
}
