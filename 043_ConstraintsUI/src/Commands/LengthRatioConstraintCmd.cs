/*
 * Command that fixes the length ratio of two lines. It picks two lines and offers their current
 * ratio, second length over first, as the default; lines of length 4 and 6 give 1.5. The entered
 * ratio and both identifiers, in pick order, go into the constraint, which is added with no set
 * passed.
 */
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace ConstraintsUI.Commands
{
  public class LengthRatioConstraintCmd : ConstraintsCreationCmd
  {
    public static LengthRatioConstraintCmd Instance => _instance;

    private static LengthRatioConstraintCmd _instance;

    public override string EnglishName => "LengthRatioConstraint";

    public LengthRatioConstraintCmd()
    {
      _instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select instances
      if (!GetTwoLines(out var objRef1, out var line11, out var objRef2, out var line21))
        return Result.Cancel;

      // Ratio
      var ratio = line21.Length / line11.Length;
      // GetNumber for target ratio
      if (RhinoGet.GetNumber("Enter desired ratio", false, ref ratio) != Result.Success)
        return Result.Cancel;

      // Create ratio constraint
      var lengthRatioConstraint = new LengthRatioConstraint()
      {
        IdentifierOne = Utils.ConstraintIdentifierFromObjRef(objRef1),
        IdentifierTwo = Utils.ConstraintIdentifierFromObjRef(objRef2),
        Ratio = ratio
      };

      // Identifier order matches the ratio's direction, so swapping the picks inverts the meaning
      // of the value.
      this.AddConstraint(lengthRatioConstraint, null);

      return Result.Success;
    }

  }
}
