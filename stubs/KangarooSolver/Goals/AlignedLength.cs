// Stand-in for the Kangaroo solver library: KangarooSolver.Goals.AlignedLength, keeps the length of a segment measured along a direction (plain stand-in: keeps the values its callers read and asks for no move; it solves nothing).
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver.Goals
{
  public class AlignedLength : GoalObject
  {
    public Vector3d AlignmentDirection;
    public double TargetLength;

    public AlignedLength(int s, int e, Vector3d direction, double length, bool signed, double k)
    {
      Init(new[] { s, e }, k);
      AlignmentDirection = direction;
      TargetLength = length;
    }
  }
}
