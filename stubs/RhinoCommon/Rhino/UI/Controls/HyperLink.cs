// Stand-in for the host SDK: Rhino.UI.Controls.HyperLink, a link label with its own colours; here an Eto
// LinkButton whose colours are the button's.
namespace Rhino.UI.Controls
{
  public class HyperLink : Eto.Forms.LinkButton
  {
    public Eto.Drawing.Color BackColor
    {
      get => BackgroundColor;
      set => BackgroundColor = value;
    }

    public Eto.Drawing.Color TextColorDisabled
    {
      get => DisabledTextColor;
      set => DisabledTextColor = value;
    }
  }
}
