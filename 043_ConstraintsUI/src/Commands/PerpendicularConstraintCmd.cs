/*
 * Command that makes two lines perpendicular. It picks two lines with GetTwoLines and ignores the
 * returned geometry. Both references become identifiers, stored in pick order, and the constraint
 * is added with no set passed.
 */
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;


namespace ConstraintsUI.Commands
{
  public class PerpendicularConstraintCmd : ConstraintsCreationCmd
  {
    /// <summary>
    /// Set by the constructor, so it holds the most recently constructed command.
    /// </summary>
    public static PerpendicularConstraintCmd Instance { get; private set; }

    public override string EnglishName => "PerpendicularConstraint";

    public PerpendicularConstraintCmd()
    {
      PerpendicularConstraintCmd.Instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select instance
      if (!GetTwoLines(out var objRef1, out _, out var objRef2, out _))
        return Result.Cancel;

      // Create constraint
      var perpendicularConstraint = new PerpendicularConstraint()
      {
        IdentifierOne = Utils.ConstraintIdentifierFromObjRef(objRef1),
        IdentifierTwo = Utils.ConstraintIdentifierFromObjRef(objRef2)
      };

      this.AddConstraint(perpendicularConstraint, null);

      return Result.Success;
    }

  }
}
