/*
 * Adds an aligned length constraint to one selected line. The steps match the aligned distance
 * command, except that the line comes from a single picked object. Its object reference is turned
 * into a curve-line identifier and a sketch-plane set is looked up for the constraint. An
 * alignment direction is then chosen in that set's plane, and the user confirms or edits the
 * suggested target length before the constraint is added.
 */
using ConstraintsUI.ConstraintsSDK;

using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Commands;
using Rhino.Collections;

using System;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Display;
using Rhino.UI;

namespace ConstraintsUI.Commands
{
  public class AlignedLengthConstraintCmd : ConstraintsCreationCmd
  {
    public AlignedLengthConstraintCmd()
    {
      Instance = this;
    }

    public static AlignedLengthConstraintCmd Instance {get; private set;}

    public override string EnglishName {get{return "AlignedLengthConstraint";}}

    protected override Rhino.Commands.Result Run(Rhino.RhinoDoc doc, Rhino.Commands.RunMode mode)
    {
      if(!GetLine("Select line", out Rhino.DocObjects.ObjRef lineObjRef, out Line constraintsLine, usePreselect: true)) return Rhino.Commands.Result.Cancel;

      ConstraintsCurveLineIdentifier constraintsIdentifier = new ConstraintsCurveLineIdentifier();
      constraintsIdentifier.LineIdentifier = Utils.ConstraintIdentifierFromObjRef(lineObjRef);
      AlignedLengthConstraint constraint = new AlignedLengthConstraint();
      // The identifier is attached before the set lookup, which receives the whole constraint.
      constraint.SetLineIdentifier(constraintsIdentifier);
      if(!TryGetSetForNewConstraint(constraint, out SketchPlaneObject constraintSet)) return Rhino.Commands.Result.Cancel;
      // A successful lookup can still hand back no set, and without one there is no sketch plane
      // to read, so the command stops here.
      if(constraintSet == null) return Rhino.Commands.Result.Cancel;
      if(!constraintSet.SketchPlane.TryGetPlane(out Plane pln)) return Rhino.Commands.Result.Cancel;
      if(!GetAlignmentVector(pln, out Vector2d alignmentVector, out Vector3d alignmentDirection)) return Rhino.Commands.Result.Cancel;

      // The dot product is signed, so Abs keeps the suggested default non-negative whichever way
      // the line or the alignment points.
      double targetLength = Math.Abs(alignmentDirection * constraintsLine.Direction);
      var getNumberResult = RhinoGet.GetNumber("Enter target length", false, ref targetLength);
      if (getNumberResult != Rhino.Commands.Result.Success) return Rhino.Commands.Result.Cancel;
      constraint.TargetLength = targetLength;

      constraint.AlignmentVector = alignmentVector;

      AddConstraint(constraint, constraintSet);

      return Rhino.Commands.Result.Success;
    }
  }
}
