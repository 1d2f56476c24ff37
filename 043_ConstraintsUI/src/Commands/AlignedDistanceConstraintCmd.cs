/*
 * Builds an aligned length constraint between two picked points. The user picks the points, a
 * sketch-plane set is looked up for the constraint, and an alignment direction is chosen in that
 * set's plane. A target distance is then entered before the constraint is added. A cancelled or
 * failed step returns Cancel before AddConstraint runs.
 */
using ConstraintsUI.ConstraintsSDK;

using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Commands;
using Rhino.Collections;

using System;

namespace ConstraintsUI.Commands
{
  public class AlignedDistanceConstraintCmd : ConstraintsCreationCmd
  {
    public AlignedDistanceConstraintCmd()
    {
      // Each construction replaces the static Instance with the newest object.
      Instance = this;
    }

    public static AlignedDistanceConstraintCmd Instance {get; private set;}

    public override string EnglishName {get{return "AlignedDistanceConstraint";}}

    protected override Rhino.Commands.Result Run(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      if(!GetPointPointLine(out ConstraintsPointPointLineIdentifier constraintsIdentifier, out Line constraintsLine)) return Rhino.Commands.Result.Cancel;

      AlignedLengthConstraint constraint = new AlignedLengthConstraint();
      constraint.SetLineIdentifier(constraintsIdentifier);
      if(!TryGetSetForNewConstraint(constraint, out SketchPlaneObject constraintSet)) return Rhino.Commands.Result.Cancel;
      if(constraintSet == null) return Rhino.Commands.Result.Cancel;
      if(!constraintSet.SketchPlane.TryGetPlane(out Plane pln)) return Rhino.Commands.Result.Cancel;
      if(!GetAlignmentVector(pln, out Vector2d alignmentVector, out Vector3d alignmentDirection)) return Rhino.Commands.Result.Cancel;

      // The default target is the line's span along the alignment: for a line from (0,0,0) to
      // (3,4,0) and direction (-1,0,0), the dot product is -3 and Abs gives 3.
      double targetLength = Math.Abs(alignmentDirection * constraintsLine.Direction);
      var getNumberResult = RhinoGet.GetNumber("Enter target distance", false, ref targetLength);
      if (getNumberResult != Rhino.Commands.Result.Success) return Rhino.Commands.Result.Cancel;
      constraint.TargetLength = targetLength;

      constraint.AlignmentVector = alignmentVector;

      AddConstraint(constraint, constraintSet);

      return Rhino.Commands.Result.Success;
    }
  }
}
