// Stand-in for the host SDK: Rhino.UI.IPanelsService, the platform layer's hosting of panels.
namespace Rhino.UI
{
  public interface IPanelsService
  {
  }
}
