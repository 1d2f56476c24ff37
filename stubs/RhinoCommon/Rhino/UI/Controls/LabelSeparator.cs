// Stand-in for the host SDK: Rhino.UI.Controls.LabelSeparator, a heading label over a dividing line; here an Eto Label.
namespace Rhino.UI.Controls
{
  public class LabelSeparator : Eto.Forms.Label
  {
    public LabelSeparator() { }

    public Eto.Drawing.Color Color { get; set; }
    public Eto.Drawing.Padding Padding { get; set; }
  }
}
