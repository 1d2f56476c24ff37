// Stand-in for the older node editor's SDK: a mouse event on the canvas, in canvas coordinates.
using System.Drawing;
using System.Windows.Forms;

namespace Grasshopper.GUI.Canvas
{
  public class GH_CanvasMouseEvent
  {
    public GH_CanvasMouseEvent(GH_Viewport viewport, MouseEventArgs e)
    {
      WinFormsEventArgs = e;
      CanvasLocation = new PointF(e.X / viewport.Zoom, e.Y / viewport.Zoom);
    }

    public MouseEventArgs WinFormsEventArgs { get; }
    public PointF CanvasLocation { get; }
    public MouseButtons Button => WinFormsEventArgs.Button;
  }
}
