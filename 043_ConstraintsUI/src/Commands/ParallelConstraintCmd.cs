/*
 * Command that makes lines parallel. It gets line picks through GetMultipleLines, called with 2,
 * and adds one identifier per reference to the constraint's list. The constraint is then added
 * with no set passed.
 */
using Eto.Forms;
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.UI;

namespace ConstraintsUI.Commands
{
  public class ParallelConstraintCmd : ConstraintsCreationCmd
  {
    /// <summary>
    /// Set by the constructor, so it holds the most recently constructed command.
    /// </summary>
    public static ParallelConstraintCmd Instance { get; private set; }

    public override string EnglishName => "ParallelConstraint";

    public ParallelConstraintCmd()
    {
      ParallelConstraintCmd.Instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select instances
      if (!this.GetMultipleLines(2, out var objRefs, out _))
        return Result.Cancel;

      // Create constraint
      var parallelConstraint = new ParallelConstraint();

      foreach (var objRef in objRefs)
      {
        parallelConstraint.IdentifierList.Add(Utils.ConstraintIdentifierFromObjRef(objRef));
      }

      this.AddConstraint(parallelConstraint, null);

      return Result.Success;
    }
  }
}
