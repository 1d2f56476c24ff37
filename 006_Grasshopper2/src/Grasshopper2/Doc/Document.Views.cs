/*
 * Holds the named views, the animations, the current pan point with its zoom, and a dragging flag.
 */
using Eto.Drawing;
using Grasshopper2.Animation;

namespace Grasshopper2.Doc;

public partial class Document
{
  public NamedViews NamedViews { get; }

  public AnimationServer Animations { get; private set; }

  public (PointF Point, float Zoom) Projection { get; set; }

  public bool ViewportDragging { get; set; }
}
