// Stand-in for the older node editor's SDK: the canvas control the editor draws documents on. It
// keeps its viewport; nothing is drawn.
#if WINFORMS
using System.Windows.Forms;
#endif

namespace Grasshopper.GUI.Canvas
{
  public class GH_Canvas
#if WINFORMS
    : Control
#endif
  {
    /// <summary>
    /// The alpha (0 to 255) for details that fade out at low zoom; full at the stand-in's zoom of 1.
    /// </summary>
    public static int ZoomFadeLow => 255;

    public GH_Viewport Viewport { get; } = new GH_Viewport();
  }
}
