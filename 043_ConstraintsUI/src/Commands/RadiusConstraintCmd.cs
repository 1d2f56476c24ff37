/*
 * Adds a RadiusConstraint to a picked arc. The arc's current radius is the prompt's default, so
 * accepting it keeps the present size. Cancelling either the pick or the prompt adds nothing.
 */
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;

namespace ConstraintsUI.Commands
{
  public class RadiusConstraintCmd : ConstraintsCreationCmd
  {
    public RadiusConstraintCmd()
    {
      Instance = this;
    }

    public static RadiusConstraintCmd Instance { get; private set; }

    public override string EnglishName => "RadiusConstraint";

    protected override Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      if (!GetArc("Select arc", out var arcPair))
        return Result.Cancel;

      var radius = arcPair.Arc.Radius;
      if (RhinoGet.GetNumber("Enter desired radius", false, ref radius) != Result.Success)
        return Result.Cancel;

      RadiusConstraint constraint = new RadiusConstraint();
      // The ObjRef stored alongside the arc in the ArcPair is what becomes the constraint
      // identifier.
      constraint.ArcIdentifier = Utils.ConstraintIdentifierFromObjRef(arcPair.ObjRef);
      constraint.Radius = radius;
      AddConstraint(constraint);

      return Result.Success;
    }
  }
}
