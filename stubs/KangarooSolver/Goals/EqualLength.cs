// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.EqualLength, makes segments equally long (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class EqualLength : GoalObject
  {
    public EqualLength(int[] starts, int[] ends, double k)
    {
      Init(starts.Concat(ends).ToArray(), k);
    }
  }
}
