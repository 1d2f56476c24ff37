// Stand-in for the older node editor's SDK: where and how an object sits on the canvas.
using System.Collections.Generic;
using System.Drawing;

namespace Grasshopper.Kernel
{
  public interface IGH_Attributes
  {
    RectangleF Bounds { get; set; }
    PointF Pivot { get; set; }
    bool Selected { get; set; }
    PointF InputGrip { get; }
    PointF OutputGrip { get; }
    void ExpireLayout();
    /// <summary>The object these attributes belong to.</summary>
    IGH_DocumentObject DocObject { get; }
    /// <summary>The attributes of the object on the canvas: a component's for its parameters, else these.</summary>
    IGH_Attributes GetTopLevel { get; }
    void AppendToAttributeTree(List<IGH_Attributes> attributes);
  }
}
