// Stand-in for the older node editor's SDK: canvas attributes of an object: a box around the pivot,
// wire grips at its sides, selection, and the mouse and paint callbacks the canvas would make. Nothing
// is drawn.
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel
{
  public class GH_Attributes<T> : IGH_Attributes where T : class, IGH_DocumentObject
  {
    public GH_Attributes(T owner)
    {
      Owner = owner;
    }

    public T Owner { get; }
    public RectangleF Bounds { get; set; }
    public PointF Pivot { get; set; }
    public bool Selected { get; set; }

    public virtual PointF InputGrip => new PointF(Bounds.Left, Bounds.Top + 0.5f * Bounds.Height);
    public virtual PointF OutputGrip => new PointF(Bounds.Right, Bounds.Top + 0.5f * Bounds.Height);

    public void ExpireLayout() => Layout();

    public IGH_DocumentObject DocObject => Owner;

    public IGH_Attributes GetTopLevel => (Owner as GH_DocumentObject)?.m_owner is IGH_Component component && component.Attributes is IGH_Attributes top && top != this ? top.GetTopLevel : this;

    protected virtual void Layout() => Bounds = new RectangleF(Pivot.X - 25f, Pivot.Y - 10f, 50f, 20f);

    protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel) { }

    /// <summary>Draws the wires from the sources into the object (nothing is drawn).</summary>
    protected void RenderIncomingWires(GH_Painter painter, IEnumerable<IGH_Param> sources, GH_ParamWireDisplay style) { }

    public virtual void AppendToAttributeTree(List<IGH_Attributes> attributes) => attributes.Add(this);

    public virtual void SetupTooltip(PointF canvasPoint, GH_TooltipDisplayEventArgs e) => e.Description = Owner.Description;

    public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
  }
}
