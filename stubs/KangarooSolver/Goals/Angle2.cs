// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.Angle2, keeps the unsigned angle between two segments (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class Angle2 : GoalObject
  {
    public Angle2(double k, double ra, int s1, int e1, int s2, int e2)
    {
      Init(new[] { s1, e1, s2, e2 }, k);
    }
  }
}
