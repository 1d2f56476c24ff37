// Stand-in for the host SDK: Rhino.UI.Controls.EtoExpanderHandler, the platform handler that draws an Eto
// Expander's header with a dividing line; here Eto's themed expander with the header's Divider.
namespace Rhino.UI.Controls
{
  public class EtoExpanderHandler : Eto.Forms.ThemedControls.ThemedExpanderHandler
  {
    public Divider Divider { get; } = new Divider();
  }
}
