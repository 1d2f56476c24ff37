using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

namespace ScriptComponents.Components;

public partial class BaseScriptComponent
{
  protected partial class ComponentAttributes
  {
    /// <summary>
    /// Links the component to its open script editor: the four sides of the box spanned by the component's
    /// bounds and the editor's bounds (mapped onto the canvas), shaded from the component out, with their edges.
    /// </summary>
    private void DrawEditorCone(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      if (context.Control is not Grasshopper2.UI.Canvas.Canvas canvas)
        return;

      RectangleF near = Bounds;
      near.Inflate(s_border_deflate);
      RectangleF far = canvas.Map((RectangleF)m_owner.Context.ScriptEditor.GetBounds(), CoordinateSystem.Screen, CoordinateSystem.Content);

      Color from = Color.FromArgb(0, 0, 0, 64);
      Color to = Colors.Transparent;
      Graphics graphics = context.Graphics;

      BoxSide(graphics, from, to, near.TopLeft, near.TopRight, far.TopLeft, far.TopRight);
      BoxSide(graphics, from, to, near.BottomLeft, near.BottomRight, far.BottomLeft, far.BottomRight);
      BoxSide(graphics, from, to, near.TopLeft, near.BottomLeft, far.TopLeft, far.BottomLeft);
      BoxSide(graphics, from, to, near.TopRight, near.BottomRight, far.TopRight, far.BottomRight);

      BoxEdge(graphics, from, to, 1f, near.TopLeft, far.TopLeft, Anchor.Top | Anchor.Left);
      BoxEdge(graphics, from, to, 1f, near.TopRight, far.TopRight, Anchor.Top | Anchor.Right);
      BoxEdge(graphics, from, to, 1f, near.BottomLeft, far.BottomLeft, Anchor.Bottom | Anchor.Left);
      BoxEdge(graphics, from, to, 1f, near.BottomRight, far.BottomRight, Anchor.Bottom | Anchor.Right);
    }
  }
}
