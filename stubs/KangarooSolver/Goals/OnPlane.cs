// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.OnPlane, pulls particles onto a plane (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class OnPlane : GoalObject
  {
    public OnPlane(List<int> p, Plane plane, double k)
    {
      Init(p.ToArray(), k);
    }
  }
}
