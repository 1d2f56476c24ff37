// Stand-in for the host SDK: Rhino.Geometry.ParticleSystem, a system of particles (a type the code tells apart from
// other collections; nothing in the repository makes one).

namespace Rhino.Geometry
{
  public class ParticleSystem
  {
  }
}
