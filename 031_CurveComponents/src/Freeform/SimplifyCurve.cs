/*
 * Grasshopper component that runs RhinoCommon's Curve.Simplify on one curve and reports whether it
 * produced a new curve. Lines, circles and arcs pass through flagged unchanged, and so do
 * polylines when merging is off. Every other input is converted to a Rhino curve and simplified
 * with all options except RebuildRationals, and Merge is also cleared when the toggle is off.
 */
using GrasshopperIO;

namespace CurveComponents.Freeform;

[IoId("00000000-ab6f-4c58-806d-0a44e5b73077")]
[Author("ObleDor")]
public sealed class SimplifyCurve : Component
{
  public SimplifyCurve()
    : base(
      new Nomen("Simplify Curve",
        "Simplify a curve by combining compatible consecutive segments.",
        chapter: "Curve", section: "Freeform",
        slot: 30, rank: Rank.Important))
  { }

  public SimplifyCurve(IReader reader)
    : base(reader)
  {
    // A component read back with only its Curve output gets the Simplified output appended, so its
    // outputs match AddOutputs.
    if (Parameters.OutputCount is 1)
      Parameters.AddOutput(CreateSimplifiedParameter());
  }

  protected override void AddInputs(InputAdder inputs)
  {
    const string curveName = "Curve";
    const string curveNick = "Cr";
    const string curveDesc = "Curve to simplify.";

    #region Merge Consecutive?

    const string mergeName = "Merge Consecutive";
    const string mergeNick = "Mc";

    const string mergeDesc = "Merge consecutive collinear lines and co-circular arcs.";

    const string mergeTrue = "Merge";
    const string mergeFalse = "Retain";

    const string mergeTrueDesc = "Combine consecutive lines and arcs if possible.";
    const string mergeFalseDesc = "Keep consecutive lines and arcs separate.";

    #endregion

    const string distanceName = "Distance Tolerance";
    const string distanceNick = "Dt";
    const string distanceDesc = "Distance tolerance for simplification.";

    const string angleName = "Angle Tolerance";
    const string angleNick = "At";
    const string angleDesc = "Angle tolerance for simplification.";

    inputs.AddCurve(curveName, curveNick, curveDesc);
    inputs.AddBoolean(mergeName, mergeNick, mergeDesc, (mergeTrue, mergeTrueDesc), (mergeFalse, mergeFalseDesc)).Set(true);
    inputs.AddNumber(distanceName, distanceNick, distanceDesc, new UiNumber(4, 0.001m, 0m, 0.1m));
    inputs.AddAngle(angleName, angleNick, angleDesc).Set(Angle.FromDegrees(0.1));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    const string curveName = "Curve";
    const string curveNick = "Cr";
    const string curveDesc = "Simplified curve.";

    outputs.AddCurve(curveName, curveNick, curveDesc);
    outputs.Add(CreateSimplifiedParameter());
  }

  private static BooleanParameter CreateSimplifiedParameter()
  {
    const string simplifiedName = "Simplified";
    const string simplifiedNick = "Sm";
    const string simplifiedDesc = "True if the curve was modified in any way.";

    var parameter = new BooleanParameter(new Nomen(simplifiedName, simplifiedDesc, rank: Rank.Normal), Access.Item);
    // The nickname is applied through UserName because the Nomen here carries only name and
    // description.
    parameter.UserName = simplifiedNick;
    return parameter;
  }

  protected override void Process(IDataAccess access)
  {
    const CurveSimplifyOptions defaultOptions = CurveSimplifyOptions.All;

    const CurveSimplifyOptions removeMerge = CurveSimplifyOptions.Merge;

    access.GetItem(0, out object input);
    access.GetItem(1, out bool merge);
    access.GetItem(2, out double distance);
    access.GetItem(3, out Angle angle);

    switch (input)
    {
      // These inputs are output as they are, with Simplified set to false.
      case Line:
      case Circle:
      case Arc:
        access.SetItem(0, input);
        access.SetItem(1, false);
        return;

      case Polyline when !merge:
        access.SetItem(0, input);
        access.SetItem(1, false);
        return;
    }

    access.VerifyCurveAssistant(input, out var assistant);

    var options = defaultOptions;
    options &= ~CurveSimplifyOptions.RebuildRationals;

    if (!merge)
      options &= ~removeMerge;

    var curve = assistant.ConvertToRhinoCurve(input);
    // Simplify returns null when nothing could be simplified. In that case the original curve is
    // output and Simplified is false.
    var simple = curve.Simplify(options, distance, angle.Radians);

    access.SetItem(0, simple ?? curve);
    access.SetItem(1, simple is not null);
  }
}
