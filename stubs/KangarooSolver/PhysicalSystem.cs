// Stand-in for the Kangaroo solver library: KangarooSolver.PhysicalSystem (plain stand-in). A step lets every
// goal compute its moves from the current positions, then moves each particle by the weighted mean of
// the moves asked of it. The library's own goal types ask for no move here (they solve nothing).
using System.Collections.Generic;
using Rhino.Geometry;

namespace KangarooSolver
{
  public class PhysicalSystem
  {
    double m_vsum;

    public List<Particle> Particles { get; } = new List<Particle>();

    public int ParticleCount() => Particles.Count;

    public void AddParticle(Point3d p, double m) => Particles.Add(new Particle(p, m));

    /// <summary>Index of the first particle within tol of pos (current or start position), or -1.</summary>
    public int FindParticleIndex(Point3d pos, double tol, bool byCurrent)
    {
      for (int i = 0; i < Particles.Count; i++)
      {
        var at = byCurrent ? Particles[i].Position : Particles[i].StartPosition;
        if (at.DistanceTo(pos) <= tol)
          return i;
      }
      return -1;
    }

    /// <summary>Gives a goal built from positions the indices of the particles there, adding particles where none is.</summary>
    public void AssignPIndex(IGoal goal, double tol)
    {
      var pindex = new int[goal.PPos.Length];
      for (int i = 0; i < pindex.Length; i++)
      {
        pindex[i] = FindParticleIndex(goal.PPos[i], tol, false);
        if (pindex[i] == -1)
        {
          AddParticle(goal.PPos[i], 1.0);
          pindex[i] = Particles.Count - 1;
        }
      }
      goal.PIndex = pindex;
    }

    public void Step(List<IGoal> goals, bool parallel, double tolerance)
    {
      var sum = new Vector3d[Particles.Count];
      var weight = new double[Particles.Count];
      foreach (var goal in goals)
      {
        goal.Calculate(Particles);
        for (int i = 0; i < goal.PIndex.Length; i++)
        {
          int pi = goal.PIndex[i];
          sum[pi] += goal.Move[i] * goal.Weighting[i];
          weight[pi] += goal.Weighting[i];
        }
      }
      m_vsum = 0.0;
      for (int i = 0; i < Particles.Count; i++)
      {
        if (weight[i] <= 0.0)
          continue;
        var move = sum[i] / weight[i];
        Particles[i].Position += move;
        m_vsum += move.SquareLength;
      }
    }

    /// <summary>Sum of the squared particle moves of the last step.</summary>
    public double GetvSum() => m_vsum;

    public object GetOutput(IGoal goal) => goal.Output(Particles);

    /// <summary>Puts every particle back at its start position.</summary>
    public void Restart()
    {
      foreach (var p in Particles)
        p.Position = p.StartPosition;
      m_vsum = 0.0;
    }
  }
}
