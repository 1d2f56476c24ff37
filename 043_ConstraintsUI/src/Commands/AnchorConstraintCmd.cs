/*
 * Rhino command that anchors one point of a curve to a fixed position. It gets the picked point,
 * the object and an index from GetCurveParticlePoint, and wraps them in an AnchorConstraint
 * identifier. It then asks which set the constraint joins and reads an anchor position, which it
 * stores in that set's sketch-plane coordinates before adding the constraint.
 */
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace ConstraintsUI.Commands
{
  public class AnchorConstraintCmd : ConstraintsCreationCmd
  {
    /// <summary>
    /// Assigned in the constructor, so it holds the most recently constructed command and is null
    /// before any construction.
    /// </summary>
    public static AnchorConstraintCmd Instance => _instance;
    private static AnchorConstraintCmd _instance;

    public override string EnglishName => "AnchorConstraint";

    public AnchorConstraintCmd()
    {
      _instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select instances
      if (!GetCurveParticlePoint("Select curve", out Point3d selectPoint, out var objId, out var i, out _))
        return Result.Cancel;


      // Create set
      var anchorConstraint = new AnchorConstraint();
      // The picked index is stored as a mesh-vertex component, so the identifier names one point
      // of the object rather than the whole object.
      var comp = new ComponentIndex(ComponentIndexType.MeshVertex, i);
      anchorConstraint.Identifier = new ConstraintObjectIdentifier(objId, comp);
      if (!TryGetSetForNewConstraint(anchorConstraint, out var set))
        return Result.Cancel;

      // Specify anchor point
      var getPoint = RhinoGet.GetPoint("Choose position to anchor to", true, out var anchorPoint);
      // Pressing Enter without picking gives Result.Nothing, and the point picked at selection
      // becomes the anchor; any other non-success result cancels.
      if (getPoint == Result.Nothing)
        anchorPoint = selectPoint;
      else if (getPoint != Result.Success)
        return Result.Cancel;

      // The anchor is kept in 2D sketch-plane coordinates; if projection fails the command returns
      // Failure and adds nothing.
      if (!set.SketchPlane.ClosestPoint(anchorPoint, out var x, out var y))
        return Result.Failure;

      anchorConstraint.AnchorPoint = new Point2d(x, y);

      this.AddConstraint(anchorConstraint, set);

      return Result.Success;
    }

  }
}
