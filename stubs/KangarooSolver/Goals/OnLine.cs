// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.OnLine, pulls particles onto a line (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class OnLine : GoalObject
  {
    public Line Line;

    public OnLine(List<int> p, Line line, double k)
    {
      Init(p.ToArray(), k);
      Line = line;
    }
  }
}
