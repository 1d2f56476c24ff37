/*
 * Constrains a particle point picked on one curve to a user-chosen parameter along a second curve.
 * The base class's GetCurveParticlePoint supplies the point's object id and particle index, and
 * the target curve comes from GetCurveSegment. The entered parameter, bounded to 0 to 1 by the
 * prompt, is stored as LineParameter.
 */
using ConstraintsUI.ConstraintsSDK;
using ConstraintsUI.KangarooWrapper;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace ConstraintsUI.Commands
{
  public class PointAlongCurveConstraintCmd : ConstraintsCreationCmd
  {
    public PointAlongCurveConstraintCmd()
    {
      Instance = this;
    }

    public static PointAlongCurveConstraintCmd Instance { get; private set; }

    public override string EnglishName => "PointAlongCurveConstraint";

    protected override Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      if (!GetCurveParticlePoint("Select curve for point", out var pt, out var id, out var index, out var particlePoints))
        return Result.Cancel;

      doc.Objects.UnselectAll();
      GetCurveSegment.SetCommandPrompt("Select curve for point to lie along");

      if (!GetCurveSegment.GetOne(out var curveTwo, out var curveTwoObj))
        return Result.Cancel;

      // IsLinear and IsArc test the shape rather than the type, so lines and arcs pass even when
      // they are not NurbsCurve instances. Any other curve prints a message and cancels.
      if (!(curveTwo.IsLinear() || curveTwo is NurbsCurve || curveTwo.IsArc()))
      {
        RhinoApp.WriteLine("Curve must be a line, arc, or nurbs curve");
        return Result.Cancel;
      }

      var lineParameter = 0.5;
      // The last two arguments bound the accepted number to the 0 to 1 range, and 0.5 is the
      // default.
      if (RhinoGet.GetNumber("Enter line parameter [0.0, 1.0]", false, ref lineParameter, 0.0, 1.0) != Result.Success)
        return Result.Cancel;

      // Create a constraint
      var pointAlongCurveConstraint = new PointAlongCurveConstraint();
      pointAlongCurveConstraint.CurveIdentifier = Utils.ConstraintIdentifierFromObjRef(curveTwoObj);

      // The particle index is wrapped as a MeshVertex component index, which pairs with the first
      // object's id to address that one point.
      ComponentIndex ci = new ComponentIndex(ComponentIndexType.MeshVertex, index);
      pointAlongCurveConstraint.PointIdentifier = new ConstraintObjectIdentifier(id, ci);

      pointAlongCurveConstraint.LineParameter = lineParameter;
      AddConstraint(pointAlongCurveConstraint);
      
      return Result.Success;
    }
  }
}
