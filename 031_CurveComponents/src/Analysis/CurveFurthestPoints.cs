/*
 * Measures the largest distance between two curves and reports it, together with the parameter
 * loci of the two points where it occurs and the segment joining them. Both inputs are converted
 * to Rhino curves for the distance search. The resulting parameters are then evaluated back on the
 * original inputs through each input's own curve assistant.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Analysis
{
  [Grasshopper2.Author("MaryK")]
  [GrasshopperIO.IoId("00000000-8360-46A2-B8F1-64C6493C17B9")]
  public sealed class CurveFurthestPoints : Component
  {
    /// <inheritdoc />
    public CurveFurthestPoints() : base(new Nomen("Curve Maximum", "Find the maximum deviation between two curves.", "Curve", "Analysis", 4))
    { }

    /// <inheritdoc />
    public CurveFurthestPoints(GrasshopperIO.IReader reader) : base(reader)
    { }

    /// <inheritdoc />
    protected override void AddInputs(InputAdder inputs)
    {
      // The defaults are a unit circle at the origin and an arc through three points that all lie
      // outside that circle.
      inputs.AddCurve("First Curve", "Ca", "First curve for deviation measurement.").Set(new Circle(Plane.WorldXY, 1));
      inputs.AddCurve("Second Curve", "Cb", "Second curve for deviation measurement.").Set(new Arc(new Point3d(1.5, -0.5, 0), new Point3d(1.5, 0.5, 0), new Point3d(2, 3, 0)));
    }

    /// <inheritdoc />
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddNumber("Deviation", "Dv", "Maximum deviation between both curves.");
      outputs.AddCurveLocus("Locus A", "Ta", "Locus of the point of maximum deviation on the first curve.");
      outputs.AddCurveLocus("Locus B", "Tb", "Locus of the point of maximum deviation on the second curve.");
      outputs.AddLine("Span", "Sp", "Line connecting the two points of maximum deviation.");
    }

    /// <inheritdoc />
    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out object crvA, out var assistantA);
      access.GetItemWithCurveAssistant(1, out object crvB, out var assistantB);

      var rhino_crvA = assistantA.ConvertToRhinoCurve(crvA);
      var rhino_crvB = assistantB.ConvertToRhinoCurve(crvB);
      // If either conversion fails, the component stops with an error and sets no outputs.
      if (rhino_crvA is null || rhino_crvB is null)
      {
        access.AddError("Unknown curve type.", "Input curve could not be converted into a valid Rhino curve.");
        return;
      }

      // The tolerance passed here is the document absolute tolerance. The reported maximum distance is discarded; only the two
      // parameters of the maximum are kept.
      access.GetTolerance(out double tolerance);
      Curve.GetDistancesBetweenCurves(rhino_crvA, rhino_crvB, tolerance, out var _, out var t0, out var t1, out var _, out var _, out var _);
      // Positions are evaluated on the input objects rather than on the converted curves. The
      // deviation output is therefore the distance between these two points, not a value returned
      // by the search.
      var distPoint0 = assistantA.EvaluatePosition(crvA, t0);
      var distPoint1 = assistantB.EvaluatePosition(crvB, t1);

      access.SetItem(0, distPoint0.DistanceTo(distPoint1));
      // The loci are stored as plain parameters, so they refer to parameter values t0 and t1 on
      // the respective curves.
      access.SetItem(1, CurveLocus.FromParameter(t0));
      access.SetItem(2, CurveLocus.FromParameter(t1));
      // The span always runs from the point on the first curve to the point on the second.
      access.SetItem(3, new Line(distPoint0, distPoint1));
    }
  }
}
