/*
 * Command that ties a picked line to a guide line. It picks the line, draws it as feedback and
 * asks which set the constraint joins. It then reads a guide line from two points and stores both
 * ends in that set's sketch-plane coordinates before adding the constraint to the set.
 */
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace ConstraintsUI.Commands
{
  public class OnLineConstraintCmd : ConstraintsCreationCmd
  {
    public static OnLineConstraintCmd Instance => _instance;

    private static OnLineConstraintCmd _instance;

    public override string EnglishName => "OnLineConstraint";

    public OnLineConstraintCmd()
    {
      _instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select curve
      if(!GetLine("Select line", out var objRef, out var line11, true))
        return Result.Cancel;

      // Keeps the picked line visible during the later set and line prompts.
      this.AddFeedbackDraw(line11);
      doc.Views.Redraw();


      // Create onLineconstraint
      var onLineConstraint = new OnLineConstraint();
      // The identifier must be set before TryGetSetForNewConstraint, which receives the
      // constraint.
      onLineConstraint.Identifier = Utils.ConstraintIdentifierFromObjRef(objRef);

      // Select set
      if (!TryGetSetForNewConstraint(onLineConstraint, out var set))
        return Result.Cancel;

      // Specify line
      if (RhinoGet.GetLine(out Line line) != Result.Success)
        return Result.Cancel;

      // Both ends must project onto the sketch plane; if either fails the command returns Failure
      // and nothing is added.
      if (!set.SketchPlane.ClosestPoint(line.From, out var x1, out var y1) ||
          !set.SketchPlane.ClosestPoint(line.To, out var x2, out var y2))
        return Result.Failure;

      // Ends keep their entry order as 2D plane coordinates.
      onLineConstraint.LineStartPoint = new Point2d(x1, y1);
      onLineConstraint.LineEndPoint = new Point2d(x2, y2);

      // Add to set
      AddConstraint(onLineConstraint, set);

      return Result.Success;
    }

  }
}
