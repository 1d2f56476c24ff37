/*
 * Command that makes lines equal in length. It gets line picks through GetMultipleLines, called
 * with 2, and adds one identifier per reference to the constraint's list. The constraint is then
 * added with no set passed.
 */
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;

namespace ConstraintsUI.Commands
{
  public class EqualLengthConstraintCmd : ConstraintsCreationCmd
  {
    public static EqualLengthConstraintCmd Instance => _instance;

    private static EqualLengthConstraintCmd _instance;

    public override string EnglishName => "EqualLengthConstraint";

    public EqualLengthConstraintCmd()
    {
      _instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select instances
      if (!this.GetMultipleLines(2, out var objRefs, out _))
        return Result.Cancel;

      // Create constraint
      var equalLengthConstraint = new EqualLengthConstraint();

      // Identifiers are appended in selection order, one for each reference returned.
      foreach (var objRef in objRefs)
      {
        equalLengthConstraint.IdentifierList.Add(Utils.ConstraintIdentifierFromObjRef(objRef));
      }

      this.AddConstraint(equalLengthConstraint, null);

      return Result.Success;
    }
  }
}
