/*
 * Draws the right-triangle component's body as a diagram icon instead of its usual content. The
 * central box is set to 60 units wide and kept at least 60 tall, and both the content and the icon
 * drawing paths end up painting the diagram into that box.
 */
using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Doc;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.Skinning;
using Grasshopper2.UI.Primitives;
using Grasshopper2.Components;
using Grasshopper2;
using Grasshopper2.Doc.Attributes;

namespace MathsComponents.Trigonometry
{
  public sealed class RightTriangleTrigAttributes : ComponentAttributes
  {
    private readonly IIcon _diagram = AbstractIcon.FromResource("RightTriangleTrigDiagram", typeof(TriangleTrig));
    public RightTriangleTrigAttributes(RightTriangleTrig component) : base(component) { } 

    protected override void LayoutCentralBox(Font font)
    {
      base.LayoutCentralBox(font);
      // Width is forced to 60 whatever the base layout gave, and height only grows. For example, a
      // box 45 tall becomes 60 by 60, and one 80 tall becomes 60 by 80.
      CentralBox = new RectangleF(CentralBox.Location, new SizeF(60, Math.Max(60, CentralBox.Height)));
    }

    protected override void DrawContent(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      DrawIcon(context, skin, capsule, shade);
    }

    protected override void DrawIcon(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      IconContext ic = new IconContext(context, CentralBox, shade.Apex);
      _diagram.Draw(ic);
    }

  }

}
