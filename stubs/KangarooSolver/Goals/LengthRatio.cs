// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.LengthRatio, keeps the ratio of two segment lengths (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class LengthRatio : GoalObject
  {
    public double Ratio;

    public LengthRatio(int s1, int e1, int s2, int e2, double ratio, double k)
    {
      Init(new[] { s1, e1, s2, e2 }, k);
      Ratio = ratio;
    }
  }
}
