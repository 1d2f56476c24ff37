// Stand-in for the host SDK: Rhino.Display.DepthMode, how drawn geometry is depth tested.
namespace Rhino.Display
{
  public enum DepthMode
  {
    Neutral = 0,
    AlwaysInFront = 1
  }
}
