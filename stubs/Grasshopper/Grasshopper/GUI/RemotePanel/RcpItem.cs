// Stand-in for the older node editor's SDK: the base of remote control panel items: bounds inside the
// panel and the panel's colours. Nothing is drawn.
using System.Drawing;
#if WINFORMS
using System.Windows.Forms;
#endif
using Grasshopper.GUI.Canvas;

namespace Grasshopper.GUI.RemotePanel
{
  public abstract class RcpItem : IRcpItem
  {
    public static Color NormalFill => Color.FromArgb(235, 235, 235);
    public static Color NormalEdge => Color.FromArgb(60, 60, 60);
    public static Color ActiveFill => Color.FromArgb(255, 255, 255);
    public static Color ActiveEdge => Color.FromArgb(0, 0, 0);
    public static Color FieldFill => Color.White;
    public static Color ErrorHint => Color.FromArgb(200, 0, 0);

    public Rectangle Bounds { get; set; }

    /// <summary>
    /// The bounds less a two pixel margin.
    /// </summary>
    public Rectangle ClientBounds => Rectangle.Inflate(Bounds, -2, -2);

    public virtual int DesiredHeight => 20;
    public virtual void Render(Graphics G) { }
#if WINFORMS
    public virtual GH_ObjectResponse MouseDown(MouseEventArgs e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse MouseMove(MouseEventArgs e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse MouseUp(MouseEventArgs e) => GH_ObjectResponse.Ignore;
#endif
    public virtual void OnDelete() { }
  }
}
