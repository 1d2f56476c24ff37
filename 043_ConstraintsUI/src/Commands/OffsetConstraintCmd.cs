/*
 * Creates an OffsetConstraint between two lines or two arcs and proposes a default distance from
 * their current layout. The sketch returned for the new constraint supplies the plane that gives a
 * line offset its sign, while arcs use the difference of their radii. The entered value is stored
 * before AddConstraint receives that same sketch.
 */
using ConstraintsUI.ConstraintsSDK;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System;

namespace ConstraintsUI.Commands
{
  public class OffsetConstraintCmd : ConstraintsCreationCmd
  {
    public OffsetConstraintCmd()
    {
      Instance = this;
    }

    public static OffsetConstraintCmd Instance { get; private set; }

    public override string EnglishName => "OffsetConstraint";

    protected override Result Run(Rhino.RhinoDoc doc, RunMode mode)
    {
      if(!GetTwoArcsOrLines(out var objOne, out var curveOne, out var objTwo, out var curveTwo, out var bothArcs))
        return Result.Cancel;

      var offsetConstraint = new OffsetConstraint();
      offsetConstraint.IdentifierOne = Utils.ConstraintIdentifierFromObjRef(objOne);
      offsetConstraint.IdentifierTwo = Utils.ConstraintIdentifierFromObjRef(objTwo);

      if(!TryGetSetForNewConstraint(offsetConstraint, out var sketch))
        return Result.Cancel;

      if(!sketch.SketchPlane.TryGetPlane(out var plane))
        return Result.Cancel;

      double offsetDistance = 0;
      // bothArcs chooses the formula. Each helper sets the distance to 0 before any early false
      // return, so a failed read leaves a default of 0.
      if (bothArcs)
      {
        GetArcOffsetDefault(curveOne, curveTwo, out offsetDistance);
      }
      else
      {
        GetLineOffsetDefault(curveOne, curveTwo, plane, out offsetDistance);
      }

      if (RhinoGet.GetNumber("Offset distance", false, ref offsetDistance) != Result.Success)
        return Result.Cancel;

      offsetConstraint.OffsetDistance = offsetDistance;
      
      AddConstraint(offsetConstraint, sketch);

      return Result.Success;
    }

    bool GetLineOffsetDefault(Curve curveOne, Curve curveTwo, Plane plane, out double offsetDistance)
    {
      offsetDistance = 0;

      if (!Utils.TryGetLine(curveOne, out var lineOne)) return false;
      if (!Utils.TryGetLine(curveTwo, out var lineTwo)) return false;

      // This is the unsigned distance from lineTwo's start point to the infinite line through
      // lineOne. For example, lines along X at y=0 and y=3 give 3.
      offsetDistance = lineOne.DistanceTo(lineTwo.From, false);

      // planeA lies in the sketch plane and is perpendicular to lineOne, so the test plane's v
      // coordinate tells which side of lineOne the second line starts on.
      var planeA = Vector3d.CrossProduct(plane.Normal, lineOne.Direction);
      var testPlane = new Plane(lineOne.From, lineOne.Direction, planeA);

      testPlane.ClosestParameter(lineTwo.From, out var u, out var v);

      // Take the XY plane with lineOne along +X. A start point at y=3 gives v=3 and an offset of
      // -3, a point below the line gives +3, and a point on the line gives 0.
      offsetDistance *= -Math.Sign(v);

      return true;
    }

    bool GetArcOffsetDefault(Curve curveOne, Curve curveTwo, out double offsetDistance)
    {
      offsetDistance = 0;

      if (!curveOne.TryGetArc(out var arcOne)) return false;
      if (!curveTwo.TryGetArc(out var arcTwo)) return false;

      // Signed difference of the radii: radii 2 then 5 give 3, while 5 then 2 give -3.
      offsetDistance = arcTwo.Radius - arcOne.Radius;

      return true;
    }
  }
}
