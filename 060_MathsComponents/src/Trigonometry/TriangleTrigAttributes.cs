/*
 * Replaces a TriangleTrig component's body with a diagram icon. Layout keeps the base position but
 * forces a width of 60 and a height of at least 60, and content drawing is reduced to painting the
 * diagram into that box using shade.Apex.
 */
using Eto.Drawing;
using Grasshopper2.Components;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;
using GrasshopperIO;
using System;
using System.Linq;

namespace MathsComponents.Trigonometry
{
  public sealed class TriangleTrigAttributes : Grasshopper2.Doc.Attributes.ComponentAttributes
  {
    private readonly IIcon _diagram = AbstractIcon.FromResource("TriangleTrigDiagram", typeof(TriangleTrig));
    public TriangleTrigAttributes(TriangleTrig component) : base(component) { }

    protected override void LayoutCentralBox(Font font)
    {
      base.LayoutCentralBox(font);
      CentralBox = new RectangleF(CentralBox.Location, new SizeF(60,Math.Max(60, CentralBox.Height)));
    }

    protected override void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      // Nothing else is drawn in the content area, so the diagram forms the whole body.
      DrawIcon(context, skin, capsule, shade);
    }

    protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      IconContext ic = new IconContext(context, CentralBox, shade.Apex);
      _diagram.Draw(ic);
    }

  }

}
