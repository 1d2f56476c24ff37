// Stand-in for the older node editor's SDK: a mouse event on the canvas, in canvas coordinates.
using System.Drawing;
#if WINFORMS
using System.Windows.Forms;
#endif

namespace Grasshopper.GUI.Canvas
{
  public class GH_CanvasMouseEvent
  {
#if WINFORMS
    public GH_CanvasMouseEvent(GH_Viewport viewport, MouseEventArgs e)
    {
      WinFormsEventArgs = e;
      CanvasLocation = new PointF(e.X / viewport.Zoom, e.Y / viewport.Zoom);
    }

    public MouseEventArgs WinFormsEventArgs { get; }
#endif
    public PointF CanvasLocation { get; }
    public float CanvasX => CanvasLocation.X;
#if WINFORMS
    public MouseButtons Button => WinFormsEventArgs.Button;
    public Point ControlLocation => WinFormsEventArgs.Location;
#endif
  }
}
