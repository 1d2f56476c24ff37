/*
 * Command that makes two angles equal. It asks for two angles in turn, each defined by a pair of
 * object references. The four references become identifiers that are stored as angle one's pair
 * and angle two's pair, and the constraint is added with no set passed.
 */
using Eto.Forms;
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;

namespace ConstraintsUI.Commands
{
  public class EqualAngleConstraintCmd : ConstraintsCreationCmd
  {
    public static EqualAngleConstraintCmd Instance => _instance;

    private static EqualAngleConstraintCmd _instance;

    public override string EnglishName => "EqualAngleConstraint";

    public EqualAngleConstraintCmd()
    {
      _instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select angle one
      if (!GetAngle(out var objRef11, out var objRef12, out var arc1))
        return Result.Cancel;
      // Clears the first angle's selection before the second prompt, so the second pick starts
      // from an empty selection.
      doc.Objects.UnselectAll();

      // Select angle two
      if (!GetAngle(out var objRef21, out var objRef22, out var arc2))
        return Result.Cancel;

      // Order matters: references 11 and 12 form angle one, 21 and 22 form angle two, and each
      // pair is stored together below.
      var angleOneIdentifier = Utils.ConstraintIdentifierFromObjRef(objRef11);
      var angleTwoIdentifier = Utils.ConstraintIdentifierFromObjRef(objRef12);
      var angleThreeIdentifier = Utils.ConstraintIdentifierFromObjRef(objRef21);
      var angleFourIdentifier = Utils.ConstraintIdentifierFromObjRef(objRef22);

      // Create constraint
      var equalAngleConstraint = new EqualAngleConstraint()
      {
        AngleOneIdentifierOne = angleOneIdentifier,
        AngleOneIdentifierTwo = angleTwoIdentifier,
        AngleTwoIdentifierOne = angleThreeIdentifier,
        AngleTwoIdentifierTwo = angleFourIdentifier
      };

      this.AddConstraint(equalAngleConstraint, null);

      return Result.Success;
    }
  }
}
