/*
 * Command that fixes a line's length. It picks one line and draws it as feedback. It prompts for a
 * target length, with the current length as the default. The reference is wrapped in a line
 * identifier and a length constraint is added with no set passed.
 */
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.Input;

namespace ConstraintsUI.Commands
{
  public class LengthConstraintCmd : ConstraintsCreationCmd
  {
    public static LengthConstraintCmd Instance => _instance;

    private static LengthConstraintCmd _instance;

    public override string EnglishName => "LengthConstraint";

    public LengthConstraintCmd()
    {
      _instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      // Select instance
      if (!GetLine("Select line", out var objRef, out var line11, true))
        return Result.Cancel;

      // Draws the picked line and redraws views, so it stays visible while the length is entered.
      this.AddFeedbackDraw(line11);
      doc.Views.Redraw();

      // Get initial length
      var targetLength = line11.Length;

      // GetNumber for target length
      if (RhinoGet.GetNumber("Enter target length", false, ref targetLength) != Result.Success)
        return Result.Cancel;

      // Create constraint line Id
      var makeAlignLineId = new ConstraintsCurveLineIdentifier();
      // The line identifier wraps the plain object identifier, and the constraint takes it through
      // SetLineIdentifier.
      makeAlignLineId.LineIdentifier = Utils.ConstraintIdentifierFromObjRef(objRef);

      // Create constraint
      var lengthConstraint = new LengthConstraint();
      lengthConstraint.SetLineIdentifier(makeAlignLineId);
      // Stored exactly as entered at the prompt, in model units.
      lengthConstraint.TargetLength = targetLength;

      this.AddConstraint(lengthConstraint, null);

      return Result.Success;
    }
  }
}
