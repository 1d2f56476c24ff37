// Stand-in for the Kangaroo solver library: KangarooSolver.GoalObject, the base of goals (plain stand-in).
// A goal names its particles by index (PIndex) or by position (PPos, turned into indices by
// PhysicalSystem.AssignPIndex) and gives one move and weight per particle. This base asks for no move.
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace KangarooSolver
{
  public abstract class GoalObject : IGoal
  {
    public int[] PIndex { get; set; }
    public Point3d[] PPos { get; set; }
    public Vector3d[] Move { get; set; }
    public double[] Weighting { get; set; }

    public virtual void Calculate(List<Particle> p) { }

    public virtual object Output(List<Particle> p) => null;

    public Point3d[] GetCurrentPositions(List<Particle> p) => PIndex.Select(i => p[i].Position).ToArray();

    /// <summary>Sets PIndex, Move and Weighting for the given particles, with no move and weight k.</summary>
    protected void Init(int[] pIndex, double k)
    {
      PIndex = pIndex;
      Move = new Vector3d[pIndex.Length];
      Weighting = Enumerable.Repeat(k, pIndex.Length).ToArray();
    }

    /// <summary>Sets PPos, Move and Weighting for goals given by positions, with no move and weight k.</summary>
    protected void Init(Point3d[] pPos, double k)
    {
      PPos = pPos;
      Move = new Vector3d[pPos.Length];
      Weighting = Enumerable.Repeat(k, pPos.Length).ToArray();
    }
  }
}
