// Stand-in for the host SDK: Rhino.UI.Controls.ExpanderHeader, the header of an expander: its caption over a
// dividing line; here an Eto Panel holding the Divider.
namespace Rhino.UI.Controls
{
  public class ExpanderHeader : Eto.Forms.Panel
  {
    public ExpanderHeader()
    {
      Content = Divider;
    }

    public Divider Divider { get; } = new Divider();
  }
}
