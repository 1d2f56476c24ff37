/*
 * Builds a curve that passes through a list of points. Process drops null points and stops with an
 * error if fewer than two remain. It then clamps the degree and, for periodic knot styles, closes
 * the point list. Finally it hands the points, degree and knot style to RhinoCommon's
 * interpolation and sets the result as the only output.
 */
using System.Collections.Generic;
using System.Linq;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace CurveComponents.Freeform
{
  [Author("SamK")]
  [IoId("00000000-8DBC-465B-9ADB-196DB360F8FF")]
  public sealed class CurveThroughPoints : Component
  {
    public CurveThroughPoints()
      : base(new Nomen("Curve Through Points", "Create a curve through a sequence of points.",
          "Curve", "Freeform", 1, Rank.Normal)) { }

    public CurveThroughPoints(IReader reader)
      : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      var defaultPts = new[]
      {
              new Point3d(0.0, 0.0, 0.0),
              new Point3d(0.25, 0.5, 0.0),
              new Point3d(0.75, 0.5, 0.0),
              new Point3d(1.0, 1.0, 0.0),
            };

      inputs.AddPoint("Points", "Pt", "Sequence of points for the curve.", Access.Twig)
        .Set(defaultPts);
      inputs.AddInteger("Degree", "Dg", "Curve degree.", new UiInteger(3, 1, 11));

      // Knot style is a plain integer input whose presets store CurveKnotStyle values, so the
      // default 0 is the Uniform preset.
      var knotStyle = inputs.AddInteger("Knot Style", "Ks", "Knot style.");
      knotStyle.Set(0);
      knotStyle.Presets.Add("Uniform", "Parameter spacing between knots is always 1.0", (int)CurveKnotStyle.Uniform);
      knotStyle.Presets.Add("Chord", "Parameter spacing between knots depends on the length of the chord between them.", (int)CurveKnotStyle.Chord);
      knotStyle.Presets.Add("Root", "Parameter spacing between knots is the square root of the chord length.", (int)CurveKnotStyle.ChordSquareRoot);
      knotStyle.Presets.Add("Uniform Periodic", "Uniform parameter spacing for periodic curves.", (int)CurveKnotStyle.UniformPeriodic);
      knotStyle.Presets.Add("Chord Periodic", "Chord parameter spacing for periodic curves.", (int)CurveKnotStyle.ChordPeriodic);
      knotStyle.Presets.Add("Root Periodic", "Root paramete spacing for periodic curves.", (int)CurveKnotStyle.ChordSquareRootPeriodic);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Curve defined by a sequence of points.");
    }

    protected override void Process(IDataAccess access)
    {
      // Collect input
      access.GetTwig(0, out Twig<Point3d> pTwig);
      access.GetItem(1, out int degree);
      // The same integer is read straight back as CurveKnotStyle, so each preset maps to the enum
      // member it was built from.
      access.GetItem(2, out CurveKnotStyle knotStyle);

      // Process
      var pts = pTwig.NonNullItems.ToArray();
      // Null points are dropped first, so the two-point minimum applies to usable points only.
      if (pts.Length < 2)
      {
        access.AddError("Insufficient points.", "A curve requires at least two points.");
        return;
      }

      // Degree is forced into 1 to 11, matching the slider range declared on the input.
      access.RectifyDomain(ref degree, (1, 11), nameof(degree));

      // Values 3 to 5 are the periodic knot style presets; for those the first point is repeated
      // at the end unless the ends already lie within 1e-8, which closes the input loop.
      if ((int)knotStyle >= 3 && (int)knotStyle <= 5 &&
          (pts[0].DistanceTo(pts.Last()) > 1e-8))
      {
        // Example with the default points and Chord Periodic (4): the ends (0,0,0) and (1,1,0) are
        // about 1.41 apart, so (0,0,0) is added as a fifth point.
        pts = pts.Append(pts[0]);
      }

      // The degree is not lowered to fit the point count here, unlike the control-point component;
      // points, degree and knot style go to the interpolation unchanged.
      var interpolatedCurve = Curve.CreateInterpolatedCurve(pts, degree, knotStyle);

      // Set output
      access.SetItem(0, interpolatedCurve);
    }
  }
}
