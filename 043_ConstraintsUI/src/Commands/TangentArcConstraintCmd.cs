/*
 * Command that makes an arc tangent to another arc or a line. GetTangentArc returns both object
 * references and a curve parameter on each. These are stored beside their identifiers, and the
 * constraint is added with no set passed.
 */
using Eto.Forms;
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.UI;

namespace ConstraintsUI.Commands
{
  public class TangentArcConstraintCmd : ConstraintsCreationCmd
  {
    public static TangentArcConstraintCmd Instance => _instance;

    private static TangentArcConstraintCmd _instance;

    public override string EnglishName => "TangentArcConstraint";

    public TangentArcConstraintCmd()
    {
      _instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select arc
      if (!GetTangentArc(out var arcObjref, out var arcParam, out var objRef, out var param))
        return Result.Cancel;

      // Create constraint
      var tangentArcConstraint = new TangentArcConstraint()
      {
        ArcIdentifier = Utils.ConstraintIdentifierFromObjRef(arcObjref),
        ArcTangencyParameter = arcParam,
        ArcOrLineIdenfitier = Utils.ConstraintIdentifierFromObjRef(objRef),
        ArcOrLineTangencyParameter = param
      };
      // Each parameter is paired with its own curve's identifier, so the two pairs must not be
      // swapped.
      AddConstraint(tangentArcConstraint, null);

      return Result.Success;
    }

  }
}
