// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.Coincident, pulls two particles together (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class Coincident : GoalObject
  {
    public Coincident(int p0, int p1, double k)
    {
      Init(new[] { p0, p1 }, k);
    }
  }
}
