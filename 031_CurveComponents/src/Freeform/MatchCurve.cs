/*
 * Reshapes one end of a curve so it meets another curve with position, tangency or curvature
 * continuity, while keeping a chosen level of continuity at its other end. Both inputs are
 * converted to Rhino curves. The distances between their four endpoints decide which end of each
 * curve takes part. Rhino's match routine then does the reshaping, and only its first result is
 * output.
 */
using System;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;

using GrasshopperIO;
using RhinoMath = Rhino.RhinoMath;
using Rhino;
using Rhino.Geometry;

using Params = Grasshopper2.Parameters;

namespace CurveComponents.Freeform
{
  /// <summary>
  /// G2 curve component to match the curvature of a curve to an end of a second curve.
  /// </summary>
  [IoId("00000000-9DAA-4391-AE68-40931A0974BD")]
  [Author("ObleDor")]
  public sealed class MatchCurve : Component
  {
    public MatchCurve()
      :base (new Nomen("Match Curve", "Modify the end of one curve until it matches the position, tangency, " +
                                      "or curvature of another.",
                       "Curve", "Freeform", slot:3))
    { }

    public MatchCurve(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      // The default curve runs from (0,1,0) to (2,0,0), so its start touches the end of the
      // default guide line.
      var curve = Rhino.Geometry.Curve.CreateControlPointCurve(new[]
      {
        new Point3d(x: 0.0, y: 1.0, z: 0.0),
        new Point3d(x: 1.0, y: 2.0, z: 0.0),
        new Point3d(x: 2.0, y: 2.0, z: 0.0),
        new Point3d(x: 2.0, y: 1.0, z: 0.0),
        new Point3d(x: 2.0, y: 0.0, z: 0.0),
      });

      // Input 0 holds the curve that gets reshaped; input 1 holds the guide, which is only read.
      inputs.AddCurve("Match Curve", "Cm", "Curve to modify.").Set(curve);

      var line = new Line(Point3d.Origin, new Point3d(x: 0.0, y: 1.0, z: 0.0));
      var param = inputs.AddCurve("Guide Curve", "Cg", "Guide curve for matching.");
      param.Set(line);

      inputs.AddEnum("Match Continuity",
                     code:          "Mc",
                     info:          "Desired continuity at matching end.",
                     initial:       CurveContinuity.Curvature,
                     access:        Params.Access.Item,
                     requirement:   Params.Requirement.MustExist);
      // Inputs 2 and 3 are read by index in Process, so their order here must match.
      inputs.AddEnum("Preserve Continuity",
                     code:          "Pc",
                     info:          "Level of continuity to preserve at opposite end.",
                     initial:       PreserveEnd.Position,
                     access:        Params.Access.Item,
                     requirement:   Params.Requirement.MustExist);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Matched Curve", "Cm", "Modified curve matching the guide curve.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItemWithCurveAssistant(0, out object? curve,      out var cAsst);
      access.GetItemWithCurveAssistant(1, out object? guideCurve, out var gAsst);
      access.GetItem                  (2, out BlendContinuity endToModify);
      access.GetItem                  (3, out PreserveEnd     endToPreserve);

      //Is the guide curve continuity at the start or at the end of the curve?
      var curve_ = cAsst.ConvertToRhinoCurve(curve);
      var guide_ = gAsst.ConvertToRhinoCurve(guideCurve);
      // If either conversion fails, the solution stops with an error and no output.
      if (curve_ is null || guide_ is null)
      {
        access.AddError("Invalid Curve", "Curve could not be converted into a Rhino compliant curve.");
        return;
      }

      var ptC_start = curve_.PointAtStart;
      var ptC_end   = curve_.PointAtEnd;
      var ptG_start = guide_.PointAtStart;
      var ptG_end   = guide_.PointAtEnd;

      // Each end of the curve is paired with each end of the guide, giving four distances to
      // compare.
      var ss = ptC_start.DistanceTo(ptG_start);
      var se = ptC_start.DistanceTo(ptG_end);
      var es = ptC_end.  DistanceTo(ptG_start);
      var ee = ptC_end.  DistanceTo(ptG_end);

      //Handle each end (pair of distances) independently.
      bool startMatch = Math.Min(es, ee) < Math.Min(ss, se);
      // Worked through with the default inputs: ss=1, se=0, es=2, ee≈2.236, so startMatch is false
      // (2 < 0 fails) and endMatch is true (0 < 1). The curve's start is matched to the guide's
      // end.
      bool endMatch   = Math.Min(se, ee) < Math.Min(ss, es);

      var results = Rhino.Geometry.Curve.CreateMatchCurve(curve_, startMatch, endToModify,
                                                      guide_, endMatch, endToPreserve,
                                                      false);
      // An empty result array leaves the output unset without any error or warning.
      if(results.Length > 0)
        access.SetItem(0, results[0]);
    }
  }
}
