// Stand-in for the host SDK: Rhino.Geometry.BlendType (edge easing types).
namespace Rhino.Geometry
{
  public enum BlendType
  {
    Fillet = 0,
    Chamfer = 1,
    Blend = 2
  }
}
