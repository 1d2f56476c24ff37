/*
 * Builds an EqualRadiusConstraint from arcs picked through GetMultipleArcs with a count of 2. Each
 * returned object reference becomes one constraint identifier before the constraint is added.
 */
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;

namespace ConstraintsUI.Commands
{
  public class EqualRadiusConstraintCmd : ConstraintsCreationCmd
  {
    public EqualRadiusConstraintCmd()
    {
      Instance = this;
    }

    public static EqualRadiusConstraintCmd Instance { get; private set; }

    public override string EnglishName => "EqualRadiusConstraint";

    protected override Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      // A false result, such as a cancelled pick, ends the command before any constraint object
      // exists.
      if (!GetMultipleArcs(2, out var objRefs, out var arcs))
        return Result.Cancel;

      EqualRadiusConstraint constraint = new EqualRadiusConstraint();
      // Identifiers are added in the order GetMultipleArcs returned the references.
      foreach(var objRef in objRefs)
      {
        constraint.IdentifierList.Add(Utils.ConstraintIdentifierFromObjRef(objRef));
      }

      AddConstraint(constraint);

      return Result.Success;
    }
  }
}
