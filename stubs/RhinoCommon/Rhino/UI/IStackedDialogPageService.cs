// Stand-in for the host SDK: Rhino.UI.IStackedDialogPageService, the platform layer's hosting of options and properties pages.
namespace Rhino.UI
{
  public interface IStackedDialogPageService
  {
  }
}
