// Stand-in for the host SDK: Rhino.Display.ZBiasMode, whether drawn geometry is pushed towards the camera.
namespace Rhino.Display
{
  public enum ZBiasMode
  {
    Disabled = 0,
    TowardsCamera = 1
  }
}
