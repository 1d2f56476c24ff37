// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.Offset, keeps two segments at an offset distance in a plane (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class Offset : GoalObject
  {
    public Offset(int s1, int e1, int s2, int e2, double distance, Plane plane, double k)
    {
      Init(new[] { s1, e1, s2, e2 }, k);
    }
  }
}
