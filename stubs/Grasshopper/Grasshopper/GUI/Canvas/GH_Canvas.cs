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

    /// <summary>What the canvas draws for (the screen here).</summary>
    public GH_CanvasMode DrawingMode { get; set; } = GH_CanvasMode.Control;

    /// <summary>Draws wires and other canvas items (nothing is drawn).</summary>
    public GH_Painter Painter { get; } = new GH_Painter();

    /// <summary>The document the canvas shows.</summary>
    public Kernel.GH_Document Document { get; set; }

#if !WINFORMS
    /// <summary>The canvas area (none without a window).</summary>
    public System.Drawing.Rectangle Bounds { get; set; }

    /// <summary>Redraws the canvas (nothing is drawn).</summary>
    public void Refresh() { }

    /// <summary>Control to screen coordinates (the canvas is not on a screen: the same).</summary>
    public System.Drawing.Rectangle RectangleToScreen(System.Drawing.Rectangle rectangle) => rectangle;
#endif
  }
}
