// Stand-in for the host SDK: Rhino.UI.Controls.IHeaderButtonHandler, the handler of a section header's buttons.
namespace Rhino.UI.Controls
{
  public interface IHeaderButtonHandler
  {
  }
}
