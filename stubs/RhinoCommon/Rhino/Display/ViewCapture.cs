// Stand-in for the host SDK: Rhino.Display.ViewCapture, which renders a view into a bitmap of a given size.
// The views here have no screen and no renderer, so a capture yields no bitmap (null), the host's answer
// when a capture fails.
namespace Rhino.Display
{
  public class ViewCapture
  {
    public int Width { get; set; }
    public int Height { get; set; }
    public bool ScaleScreenItems { get; set; }
    public bool TransparentBackground { get; set; }
    public bool DrawGrid { get; set; }
    public bool DrawGridAxes { get; set; }
    public bool DrawAxes { get; set; }

    public System.Drawing.Bitmap CaptureToBitmap(RhinoView sourceView) => null;
  }
}
