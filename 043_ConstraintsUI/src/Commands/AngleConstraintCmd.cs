/*
 * Command that creates an angle constraint from either two lines or one arc. GetArcOrLineAngle
 * supplies the references and an arc that measures their current angle. The user is prompted for a
 * target in degrees, with that angle as the default. A Flip option, offered only for two picks,
 * swaps the lines and takes the complement to 360. The matching identifier is then built and the
 * constraint is added in radians, with no set passed.
 */
using System;
using Rhino;
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.UI;

namespace ConstraintsUI.Commands
{
  public class AngleConstraintCmd : ConstraintsCreationCmd
  {
    public static AngleConstraintCmd Instance => _instance;
    private static AngleConstraintCmd _instance;

    public override string EnglishName => LOC.COMMANDNAME("AngleConstraint");

    public AngleConstraintCmd()
    {
      _instance = this;
    }

    protected override Result Run(RhinoDoc doc, RunMode mode)
    {
      //Get set of lines to add constraint to
      if (!GetArcOrLineAngle(out var objRef1, out var objRef2, out var arc))
        return Result.Cancel;

      //Get initial angle
      var targetAngle = arc.AngleDegrees;

      //Setup input object
      var getNumber = new GetNumber();
      getNumber.SetCommandPrompt("Enter target angle in degrees");
      getNumber.SetDefaultNumber(targetAngle);
      // Both limits sit one model tolerance in from 0 and 360; with tolerance 0.01 the accepted
      // range is 0.01 to 359.99 degrees.
      getNumber.SetLowerLimit(doc.ModelAbsoluteTolerance, false);
      getNumber.SetUpperLimit(360.0 - doc.ModelAbsoluteTolerance, false);

      //only add the flip option if there are two selections
      if(objRef2.ObjectId!=Guid.Empty)
        getNumber.AddOption(LOC.CON("Flip"));

      // ---------
      //GetNumber
      // ---------
      while (true)
      {  
        var getResult = getNumber.Get();
        // Any result other than Option, Cancel or Number simply repeats the prompt.
        if (getResult == GetResult.Option)
        {
          (objRef1, objRef2) = (objRef2, objRef1);
          // Flipping swaps which line comes first and measures the other side: 60 becomes 300, and
          // a second flip restores 60.
          targetAngle = 360.0 - targetAngle;
          getNumber.SetDefaultNumber(targetAngle);
        }
        else if (getResult == GetResult.Cancel)
        {
          return Result.Cancel;
        }
        else if (getResult == GetResult.Number)
        {
          break;
        }
      }
      // Read after the loop, so a typed value replaces the default shown.
      targetAngle = getNumber.Number();
      // ----------
      //AngleConstraint
      // -----------
      var targetObjRef1Id = Utils.ConstraintIdentifierFromObjRef(objRef1);
      var targetObjRef2Id = Utils.ConstraintIdentifierFromObjRef(objRef2);

      var angleConstraint = new AngleConstraint();

      // Two set identifiers describe a line pair; only the first set describes a single arc.
      if (targetObjRef1Id.IsSet && targetObjRef2Id.IsSet)
      {
        var linePairIdentifier = new ConstraintsLineAngleIdentifier()
        {
          LineOneIdentifier = targetObjRef1Id,
          LineTwoIdentifier = targetObjRef2Id
        };
        angleConstraint.SetAngleIdentifier(linePairIdentifier);
      }
      else if (targetObjRef1Id.IsSet && !targetObjRef2Id.IsSet)
      {
        var arcIdentifier = new ConstraintsArcAngleIdentifier()
        {
          ArcIdentifier = targetObjRef1Id
        };
        angleConstraint.SetAngleIdentifier(arcIdentifier);
      }

      // The prompt works in degrees but the constraint stores radians, so 90 is stored as about
      // 1.5708.
      angleConstraint.TargetAngle = RhinoMath.ToRadians(targetAngle);

      AddConstraint(angleConstraint, null);

      return Result.Success;
    }

  }
}
