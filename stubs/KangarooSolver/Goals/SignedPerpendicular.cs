// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.SignedPerpendicular, makes two segments perpendicular, signed in a plane (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class SignedPerpendicular : GoalObject
  {
    public SignedPerpendicular(int p0, int p1, int p2, int p3, Plane plane, double k)
    {
      Init(new[] { p0, p1, p2, p3 }, k);
    }
  }
}
