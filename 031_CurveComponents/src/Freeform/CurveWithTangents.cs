/*
 * Interpolates a curve through an ordered point list with fixed start and end tangents. Null
 * points are dropped first. If at least two points remain, the degree is kept within 1 to 11, both
 * tangents go through unit-vector verification, and RhinoCommon interpolation with uniform knots
 * builds the curve.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System.Linq;

namespace CurveComponents.Freeform
{
  [IoId("00000000-b901-4d63-a9aa-d2e07ca0b374")]
  [Author("PeterK")]
  public sealed class CurveWithTangents : Component
  {
    public CurveWithTangents() : base(new Nomen("Curve With Tangents", "Create a curve through a sequence of points with tangent constraints at the first and last point.", "Curve", "Freeform", 1, Rank.Important)) { }
    public CurveWithTangents(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddPoint("Points", "Pt", "Sequence of points for the curve.", Access.Twig)
        .Set([new Point3d(0.0, 0.0, 0.0), new Point3d(0.5, 0.5, 0.0), new Point3d(1.0, 1.0, 0.0)]);

      inputs.AddInteger("Degree", "Dg", "Curve degree.", new UiInteger(3, 1, 11));
      inputs.AddVector("Start Tangent", "Ta", "Tangent constraint at the start of the curve.", Access.Item)
        .Set([Vector3d.XAxis]);
      inputs.AddVector("End Tangent", "Tb", "Tangent constraint at the end of the curve.", Access.Item)
        .Set([Vector3d.XAxis]);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddCurve("Curve", "Cr", "Curve defined by end tangents and a sequence of points.");
    }

    protected override void Process(IDataAccess access)
    {
      access.GetTwig(0, out Twig<Point3d> pointTwig);
      access.GetItem(1, out int degree);
      access.GetItem(2, out Vector3d startTangent);
      access.GetItem(3, out Vector3d endTangent);

      // Nulls are removed before counting, so three points with one null still pass the two-point
      // check.
      Point3d[] points = pointTwig.NonNullItems.ToArray();

      // This check runs before degree rectification, so too few points is an error whatever the
      // degree input.
      if (points.Length < 2)
      {
        access.AddError("Insufficient points.", "A curve requires at least two points.");
        return;
      }

      access.RectifyDomain(ref degree, (1, 11), "degree");
      access.VerifyUnitVector(ref startTangent, "start tangent");
      access.VerifyUnitVector(ref endTangent, "end tangent");

      // Uniform knot style spaces consecutive knots evenly rather than by chord length.
      var curve = Curve.CreateInterpolatedCurve(points, degree, CurveKnotStyle.Uniform, startTangent, endTangent);
      access.SetItem(0, curve);
    }
  }
}
