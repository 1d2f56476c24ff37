/*
 * Creates a LengthConstraint from a picked line. The line's current length is offered as the
 * default target distance, the user may type another value, and the finished constraint goes to
 * the base class's AddConstraint.
 */
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace ConstraintsUI.Commands
{
  public class DistanceConstraintCmd : ConstraintsCreationCmd
  {
    public DistanceConstraintCmd()
    {
      Instance = this;
    }

    public static DistanceConstraintCmd Instance { get; private set; }

    public override string EnglishName => "DistanceConstraint";

    protected override Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      if (!GetPointPointLine(out var identifierOne, out var line))
        return Result.Cancel;

      // Seeding the prompt with the current length means accepting the default keeps the line's
      // length unchanged. Cancelling either prompt adds nothing.
      var length = line.Length;
      if (RhinoGet.GetNumber("Enter target distance", false, ref length) != Result.Success)
        return Result.Cancel;

      LengthConstraint lengthConstraint = new LengthConstraint();
      lengthConstraint.SetLineIdentifier(identifierOne);
      lengthConstraint.TargetLength = length;
      AddConstraint(lengthConstraint);

      return Result.Success;
    }
  }
}
