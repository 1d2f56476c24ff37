// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.ArcGoal, keeps three particles (center, start, end) on an arc in a plane, optionally of a radius and angle (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class ArcGoal : GoalObject
  {
    public Plane plane;
    public bool setRadius;
    public double radius;
    public bool setAngle;
    public double restAngle;

    public ArcGoal(int center, int start, int end, Plane pl, bool setRadius, double radius, bool setAngle, double angle, double k)
    {
      Init(new[] { center, start, end }, k);
      plane = pl;
      this.setRadius = setRadius;
      this.radius = radius;
      this.setAngle = setAngle;
      restAngle = angle;
    }
  }
}
