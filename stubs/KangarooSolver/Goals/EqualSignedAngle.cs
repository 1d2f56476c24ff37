// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.EqualSignedAngle, makes pairs of segments meet at equal signed angles in a plane (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class EqualSignedAngle : GoalObject
  {
    public EqualSignedAngle(int[] startsA, int[] endsA, int[] startsB, int[] endsB, Plane pl, double k)
    {
      Init(startsA.Concat(endsA).Concat(startsB).Concat(endsB).ToArray(), k);
    }
  }
}
