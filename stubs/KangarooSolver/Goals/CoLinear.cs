// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.CoLinear, pulls particles onto one line (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class CoLinear : GoalObject
  {
    public CoLinear(List<int> p, double k)
    {
      Init(p.ToArray(), k);
    }
  }
}
