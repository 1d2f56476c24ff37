// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.ParallelMultiple, makes segments parallel (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class ParallelMultiple : GoalObject
  {
    public ParallelMultiple(List<int> starts, List<int> ends, double k)
    {
      Init(starts.Concat(ends).ToArray(), k);
    }

    public ParallelMultiple(List<Line> lines, double k)
    {
      Init(lines.SelectMany(l => new[] { l.From, l.To }).ToArray(), k);
    }
  }
}
