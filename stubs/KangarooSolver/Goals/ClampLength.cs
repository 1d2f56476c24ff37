// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.ClampLength, keeps a segment length between two limits (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class ClampLength : GoalObject
  {
    public ClampLength(int s, int e, double upper, double lower, double k)
    {
      Init(new[] { s, e }, k);
    }
  }
}
