// Stand-in for the host SDK: Rhino.Geometry.Continuity (continuity tests of curves and surfaces).
namespace Rhino.Geometry
{
  public enum Continuity
  {
    C0_continuous = 1,
    C1_continuous = 2,
    G1_continuous = 4,
    G2_continuous = 5,
    C0_locus_continuous = 6,
    C1_locus_continuous = 7,
    G1_locus_continuous = 9
  }
}
