/*
 * Ties a particle point of one curve to a second curve with a PointAlongCurveConstraint whose
 * LineParameter is fixed at 0.5. The click on the first curve is snapped to the nearest point in
 * that curve's particle set and shown as feedback. The second curve must then be a line, an arc or
 * a NURBS curve.
 */
using ConstraintsUI.ConstraintsSDK;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;

namespace ConstraintsUI.Commands
{
  public class MidPointConstraintCmd : ConstraintsCreationCmd
  {
    public MidPointConstraintCmd()
    {
      Instance = this;
    }

    public static MidPointConstraintCmd Instance { get; private set; }

    public override string EnglishName => "MidPointConstraint";

    protected override Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      Result result;
      ObjRef objRef;

      result = RhinoGet.GetOneObject("Select curve point", false, ObjectType.Curve, out objRef);
      if (result != Result.Success) return result;

      double t;
      // The curve parameter at the click gives the picked location, which is then evaluated and
      // snapped to a particle point.
      objRef.CurveParameter(out t);
      var curve = objRef.Object()?.Geometry as Curve;
      if (curve == null) return Result.Cancel;
      var pt = curve.PointAt(t);

      int index = Utils.ClosestPointInSet(Utils.GetParticlePoints(curve, doc.ModelAbsoluteTolerance), pt, out var closestPt);

      // An index of -1 is treated as no match and cancels the command.
      if (index == -1)
        return Result.Cancel;

      // Feedback drawing, deselection and redraw happen before the second prompt, so the user sees
      // the chosen point while picking the target curve.
      AddFeedbackDraw(closestPt);
      doc.Objects.UnselectAll();
      doc.Views.Redraw();
      
      GetCurveSegment.SetCommandPrompt("Select curve for point to lie along");

      if (!GetCurveSegment.GetOne(out var curveTwo, out var curveTwoObj))
        return Result.Cancel;

      if (!(curveTwo.IsLinear() || curveTwo is NurbsCurve || curveTwo.IsArc()))
      {
        RhinoApp.WriteLine("Curve must be a line, arc, or nurbs curve");
        return Result.Cancel;
      }

      // Create a constraint
      ComponentIndex ci = new ComponentIndex(ComponentIndexType.MeshVertex, index);
      var pointAlongCurveConstraint = new PointAlongCurveConstraint();
      pointAlongCurveConstraint.PointIdentifier = new ConstraintObjectIdentifier(objRef.ObjectId, ci);
      pointAlongCurveConstraint.CurveIdentifier = Utils.ConstraintIdentifierFromObjRef(curveTwoObj);
      pointAlongCurveConstraint.LineParameter = 0.5;
      AddConstraint(pointAlongCurveConstraint);

      return Result.Success;
    }
  }
}
