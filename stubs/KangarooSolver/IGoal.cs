// Stand-in for the Kangaroo solver library: KangarooSolver.IGoal, a goal acting on particles (plain stand-in).
using System.Collections.Generic;
using Rhino.Geometry;

namespace KangarooSolver
{
  public interface IGoal
  {
    int[] PIndex { get; set; }
    Point3d[] PPos { get; set; }
    Vector3d[] Move { get; set; }
    double[] Weighting { get; set; }
    void Calculate(List<Particle> p);
    object Output(List<Particle> p);
  }
}
