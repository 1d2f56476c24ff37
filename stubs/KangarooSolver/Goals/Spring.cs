// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.Spring, keeps two particles at a rest length (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class Spring : GoalObject
  {
    public double RestLength;

    public Spring(int s, int e, double l, double k)
    {
      Init(new[] { s, e }, k);
      RestLength = l;
    }
  }
}
