// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.OnCurve, pulls particles onto a curve (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class OnCurve : GoalObject
  {
    public OnCurve(List<int> p, Curve curve, double k)
    {
      Init(p.ToArray(), k);
    }
  }
}
