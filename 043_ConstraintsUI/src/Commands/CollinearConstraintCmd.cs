/*
 * Command that makes lines collinear. It gets line picks through GetMultipleLines, called with 2,
 * and adds one identifier per reference to the constraint's list. The constraint is then added
 * with no set passed.
 */
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;

namespace ConstraintsUI.Commands
{
  public class CollinearConstraintCmd : ConstraintsCreationCmd
  {
    public static CollinearConstraintCmd Instance => _instance;

    private static CollinearConstraintCmd _instance;

    public override string EnglishName => "CollinearConstraint";

    public CollinearConstraintCmd()
    {
      _instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select instances
      if (!this.GetMultipleLines(2, out var objRefs, out _))
        return Result.Cancel;

      // Create constraint
      var collinearConstraint = new CollinearConstraint();

      // Identifiers follow selection order, one per object reference.
      foreach (var objRef in objRefs)
      {
        collinearConstraint.IdentifierList.Add(Utils.ConstraintIdentifierFromObjRef(objRef));
      }

      this.AddConstraint(collinearConstraint, null);

      return Result.Success;
    }
  }
}
