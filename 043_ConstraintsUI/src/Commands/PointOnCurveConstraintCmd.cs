/*
 * Constrains a particle point picked on one curve to lie on a second curve, with no parameter
 * stored. GetCurveParticlePoint returns the point's object id and particle index. GetCurveSegment
 * supplies the target curve, which must be a line, an arc or a NURBS curve.
 */
using ConstraintsUI.ConstraintsSDK;
using ConstraintsUI.KangarooWrapper;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace ConstraintsUI.Commands
{
  public class PointOnCurveConstraintCmd : ConstraintsCreationCmd
  {
    public PointOnCurveConstraintCmd()
    {
      Instance = this;
    }

    public static PointOnCurveConstraintCmd Instance { get; private set; }

    public override string EnglishName => "PointOnCurveConstraint";

    protected override Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      if (!GetCurveParticlePoint("Select curve for point", out var pt, out var id, out var index, out var particlePoints))
        return Result.Cancel;

      doc.Objects.UnselectAll();
      GetCurveSegment.SetCommandPrompt("Select curve for point to lie on");
      
      if (!GetCurveSegment.GetOne(out var curveTwo, out var curveTwoObj))
        return Result.Cancel;

      // A curve that is not linear, not arc-shaped and not a NurbsCurve instance is rejected with
      // a message, and the command returns Cancel.
      if (!(curveTwo.IsLinear() || curveTwo is NurbsCurve || curveTwo.IsArc()))
      {
        RhinoApp.WriteLine("Curve must be a line, arc, or nurbs curve");
        return Result.Cancel;
      }

      // Create a constraint
      var pointOnCurveConstraint = new PointOnCurveConstraint();
      pointOnCurveConstraint.CurveIdentifier = Utils.ConstraintIdentifierFromObjRef(curveTwoObj);

      // The object id plus a MeshVertex component index holding the particle index identify the
      // constrained point.
      ComponentIndex ci = new ComponentIndex(ComponentIndexType.MeshVertex, index);
      pointOnCurveConstraint.PointIdentifier = new ConstraintObjectIdentifier(id, ci);

      AddConstraint(pointOnCurveConstraint);

      return Result.Success;
    }
  }
}
