// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.PullToPointLimited, pulls a particle toward a point by at most a length (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class PullToPointLimited : GoalObject
  {
    public Point3d Pt;

    public PullToPointLimited(Point3d p, Point3d target, double maxLength, double k)
    {
      Init(new[] { p }, k);
      Pt = target;
    }

    public PullToPointLimited(int p, Point3d target, double maxLength, double k)
    {
      Init(new[] { p }, k);
      Pt = target;
    }
  }
}
