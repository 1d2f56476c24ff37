// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.LineAtParameter, holds a particle at a parameter of a segment (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class LineAtParameter : GoalObject
  {
    public LineAtParameter(int p, int s, int e, double t, double k)
    {
      Init(new[] { p, s, e }, k);
    }
  }
}
