// Stand-in for the older node editor's SDK: the canvas view: its zoom and the transforms between
// canvas and control coordinates (a plain scale by the zoom).
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Grasshopper.GUI.Canvas
{
  public class GH_Viewport
  {
    public enum GH_DisplayMatrix
    {
      CanvasToControl,
    }

    public float Zoom { get; set; } = 1f;
    private static readonly SizeF ControlSize = new SizeF(1920f, 1080f);

    /// <summary>Canvas to control coordinates.</summary>
    public RectangleF ProjectRectangle(RectangleF rectangle) => new RectangleF(rectangle.X * Zoom, rectangle.Y * Zoom, rectangle.Width * Zoom, rectangle.Height * Zoom);

    /// <summary>Control to canvas coordinates.</summary>
    public RectangleF UnprojectRectangle(RectangleF rectangle) => new RectangleF(rectangle.X / Zoom, rectangle.Y / Zoom, rectangle.Width / Zoom, rectangle.Height / Zoom);

    public Matrix XFormMatrix(GH_DisplayMatrix type)
    {
      var matrix = new Matrix();
      matrix.Scale(Zoom, Zoom);
      return matrix;
    }

    /// <summary>
    /// Whether the rectangle, grown by the padding, is inside the visible part of the canvas.
    /// </summary>
    public bool IsVisible(ref RectangleF rec, float padding)
    {
      var visible = new RectangleF(0f, 0f, ControlSize.Width / Zoom, ControlSize.Height / Zoom);
      var grown = RectangleF.Inflate(rec, padding, padding);
      return visible.IntersectsWith(grown);
    }
  }
}
