// Stand-in for the host SDK: Rhino.UI.Controls.Divider, a dividing line between controls; here an Eto
// Drawable that keeps its colour.
namespace Rhino.UI.Controls
{
  public class Divider : Eto.Forms.Drawable
  {
    public Eto.Drawing.Color Color { get; set; }
  }
}
