/*
 * Divides a curve into points a fixed length apart along the curve, and holds two static helpers
 * used by the other divide components in this folder. Process reads the curve, the length and the
 * partial flag, and divides the curve through the curve assistant. It can append the end parameter
 * through IncludeFinalSegment. ParametersToOutput then converts the parameters into four arrays
 * whose entries line up with the parameters by index.
 */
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
  [IoId("00000000-6854-4e2c-a19d-2908e6983dba")]
  [Author("ObleDor")]
  public sealed class DivideByLength : Component
  {
    public DivideByLength()
    : base(new Nomen("Divide By Length", "Place points on a curve at constant length intervals, as measured along the curve.", "Curve", "Fragment", 2, Rank.Normal))
    {
    }

    public DivideByLength(IReader reader)
    : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
      object defCurve = new Circle(Plane.WorldXY, 2);
      inputs.AddCurve("Curve", "Cr", "Curve to divide.", Access.Item, Requirement.MustExist).Set(new object[] { defCurve });
      inputs.AddNumber("Length", "Ln", "Length of segments.").Set(new double[] { 1 });
      inputs.AddBoolean("Include Partial", "Pr", "Include the last segment if it is shorter than the specified length.",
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

      // The segment length is restricted to the range [1e-12, infinity) before division.
      access.RectifyDomain(ref distance, (1e-12, double.PositiveInfinity), "length");

      var parameters = curveAssistant.DivideByLength(curve, distance);
      if (includePartial)
        IncludeFinalSegment(curve, curveAssistant, ref parameters);

      ParametersToOutput(curve, curveAssistant, parameters, out Point3d[] points, out Vector3d[] tangents, out MetaData[] meta, out CurveLocus[] loci);

      access.SetTwig(0, points);
      access.SetTwig(1, tangents, meta);
      access.SetTwig(2, loci);
    }

    /// <summary>
    /// Appends the domain maximum only when the last parameter lies below max.Prev(16). A last
    /// parameter already at the end, or within that tiny gap of it, therefore does not produce a
    /// duplicate end point. The array is replaced through ref, so callers see the longer array.
    /// </summary>
    public static void IncludeFinalSegment(object curve, ICurveAssistant assistant, ref double[] parameters)
    {
      var domain = assistant.GetDomain(curve);

      var max = domain.Max;
      var fpeCount = 16;
      if (parameters.Last() < max.Prev(fpeCount))
      {
        parameters = parameters.Append(max);
      }
    }

    /// <summary>
    /// Evaluates each parameter into a position, a tangent on the default evaluation side, metadata
    /// holding that position under the display anchor name, and a curve locus. Entry i of every
    /// output array belongs to parameters[i], and an empty input yields four empty arrays.
    /// </summary>
    public static void ParametersToOutput(object curve, ICurveAssistant assistant, double[] parameters, out Point3d[] points, out Vector3d[] tangents, out MetaData[] anchors, out CurveLocus[] loci)
    {
      points = new Point3d[parameters.Length];
      tangents = new Vector3d[parameters.Length];
      anchors = new MetaData[parameters.Length];
      loci = new CurveLocus[parameters.Length];

      for (int i = 0; i < parameters.Length; i++)
      {
        points[i] = assistant.EvaluatePosition(curve, parameters[i]);
        tangents[i] = assistant.EvaluateTangent(curve, parameters[i], CurveEvaluationSide.Default);
        // The anchor lets the tangent vectors be displayed at their division points when set
        // alongside them.
        anchors[i] = MetaData.Empty.Add(StandardNames.Display.Anchor, points[i]);
        loci[i] = CurveLocus.FromParameter(parameters[i]);
      }
    }
  }
}
