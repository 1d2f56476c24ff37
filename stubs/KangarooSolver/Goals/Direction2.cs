// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.Direction2, keeps a segment along a direction (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class Direction2 : GoalObject
  {
    public Direction2(int s, int e, Vector3d direction, double k)
    {
      Init(new[] { s, e }, k);
    }
  }
}
