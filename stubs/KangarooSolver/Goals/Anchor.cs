// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.Anchor, holds a particle at a point (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class Anchor : GoalObject
  {
    public Point3d Pt;

    public Anchor(int p, Point3d pt, double k)
    {
      Init(new[] { p }, k);
      Pt = pt;
    }
  }
}
