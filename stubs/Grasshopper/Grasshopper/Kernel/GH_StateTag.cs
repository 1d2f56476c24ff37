// Stand-in for the older node editor's SDK: a small marker a parameter shows beside its grip (for example "required").
// The parts draw their own marks on the tag's stage; the stand-in's canvas draws nothing, so the tag frames are not drawn.
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Grasshopper.Kernel
{
  public abstract class GH_StateTag
  {
    public delegate void RenderSymbolDelegate(Graphics graphics, double alpha);

    public abstract string Name { get; }
    public abstract string Description { get; }
    public virtual Bitmap Icon => null;

    /// <summary>Where the tag is drawn, in canvas units.</summary>
    public RectangleF Stage { get; set; }

    public abstract void Render(Graphics graphics);

    protected void RenderTagBlankIcon(Graphics graphics, RenderSymbolDelegate symbol) { }
    protected void RenderTagPolygonIcon(Graphics graphics, PointF[] points) { }
    protected void RenderFreeformIcon(Graphics graphics, GraphicsPath path) { }
  }
}
