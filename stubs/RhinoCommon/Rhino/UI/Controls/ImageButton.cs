// Stand-in for the host SDK: Rhino.UI.Controls.ImageButton, a flat button showing an image; here an Eto Button.
using Eto.Forms;

namespace Rhino.UI.Controls
{
  public class ImageButton : Button
  {
    public ImageButton() { }
  }
}
