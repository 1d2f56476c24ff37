// Stand-in for the host SDK: Rhino.UI.IEtoStylePageService, the platform layer's styling of Eto panels.
namespace Rhino.UI
{
  public interface IEtoStylePageService
  {
    void ApplyRhinoStyle(object etoControl);
  }
}
