// Stand-in for the Kangaroo solver library: KangarooSolver.Particle, a point the goals move (plain stand-in).
using Rhino.Geometry;

namespace KangarooSolver
{
  public class Particle
  {
    public Particle(Point3d position, double mass)
    {
      StartPosition = Position = position;
    }

    public Point3d Position { get; set; }
    public Point3d StartPosition { get; }
  }
}
