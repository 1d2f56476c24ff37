// Stand-in for the host SDK: Rhino.UI.Controls.DataSource.EventArgs, a data source's change notice.
namespace Rhino.UI.Controls.DataSource
{
  public class EventArgs : System.EventArgs
  {
  }
}
