/*
 * Builds a VerticalConstraint in the same way the horizontal command builds its constraint. Lines
 * come from GetMultipleLines with a count of 1, and each returned reference becomes one identifier
 * before AddConstraint is called.
 */
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;

namespace ConstraintsUI.Commands
{
  public class VerticalConstraintCmd : ConstraintsCreationCmd
  {
    public VerticalConstraintCmd()
    {
      Instance = this;
    }

    public static VerticalConstraintCmd Instance { get; private set; }

    public override string EnglishName => "VerticalConstraint";

    protected override Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      if (!GetMultipleLines(1, out var objRefs, out var lines))
        return Result.Cancel;

      VerticalConstraint constraint = new VerticalConstraint();
      foreach (var objRef in objRefs)
      {
        constraint.IdentifierList.Add(Utils.ConstraintIdentifierFromObjRef(objRef));
      }

      AddConstraint(constraint);

      return Result.Success;
    }
  }
}
