/*
 * Makes a HorizontalConstraint from lines picked through GetMultipleLines with a count of 1. Each
 * returned reference adds one identifier before the constraint is passed to AddConstraint.
 */
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace ConstraintsUI.Commands
{
  public class HorizontalConstraintCmd : ConstraintsCreationCmd
  {
    public HorizontalConstraintCmd()
    {
      Instance = this;
    }

    public static HorizontalConstraintCmd Instance { get; private set; }

    public override string EnglishName => "HorizontalConstraint";

    protected override Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      // A false result, such as a cancelled pick, ends the command before any constraint is built.
      if (!GetMultipleLines(1, out var objRefs, out var lines))
        return Result.Cancel;

      HorizontalConstraint constraint = new HorizontalConstraint();
      foreach (var objRef in objRefs)
      {
        constraint.IdentifierList.Add(Utils.ConstraintIdentifierFromObjRef(objRef));
      }

      AddConstraint(constraint);

      return Result.Success;
    }
  }
}
