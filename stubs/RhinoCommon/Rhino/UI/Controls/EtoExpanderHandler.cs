// Stand-in for the host SDK: Rhino.UI.Controls.EtoExpanderHandler, the platform handler that draws an Eto
// Expander's header with a dividing line; here only the header's Divider.
namespace Rhino.UI.Controls
{
  public class EtoExpanderHandler
  {
    public Divider Divider { get; } = new Divider();
  }
}
