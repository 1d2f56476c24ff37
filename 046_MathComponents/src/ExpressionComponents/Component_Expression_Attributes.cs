/*
 * Canvas attributes that show the expression text inside the component body, sized to fit that
 * text. Layout measures the expression to size the inner box, then places the inputs and the
 * output around it. Render draws the capsule, the parameters and the text box, and a double-click
 * inside the text box opens the owner's expression editor. ExpressionBounds comes from
 * m_innerBounds, which Layout sets, so hit testing and drawing depend on Layout having run.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace MathComponents.ExpressionComponents
{

  public class Component_Expression_Attributes : GH_ComponentAttributes
  {

    public Component_Expression_Attributes(Component_Expression owner) : base(owner)
    {
    }

    private Component_Expression Component
    {
      get
      {
        return (Component_Expression) base.Owner;
      }
    }

    protected override void Layout()
    {
      // Snaps the pivot to whole coordinates before the boxes are built around it.
      this.Pivot = GH_Convert.ToPoint(this.Pivot);
      this.m_innerBounds = this.LayoutExpressionBox();
      GH_ComponentAttributes.LayoutInputParams(this.Owner, this.m_innerBounds);
      GH_ComponentAttributes.LayoutOutputParams(this.Owner, this.m_innerBounds);
      this.Bounds = GH_ComponentAttributes.LayoutBounds(this.Owner, this.m_innerBounds);
    }

    private RectangleF LayoutExpressionBox()
    {
      // Height is 20 per parameter on the busier side, with a minimum of 24: 3 inputs and 1 output
      // give 60, while 1 input gives 24. Width is the text width plus 16, and the box is centred
      // on the pivot.
      var h = System.Convert.ToInt32(Math.Max(base.Owner.Params.Input.Count, base.Owner.Params.Output.Count) * 20);
      h = System.Convert.ToInt32(Math.Max(h, 24));
      var font = this.ExpressionFont();
      var w = Convert.ToInt32((GH_FontServer.StringWidth(Component.Expression, font) + 16));
      font.Dispose();
      return GH_Convert.ToRectangle(new RectangleF(Pivot.X - 0.5f * w, Pivot.Y - 0.5f * h, w, h));
    }

    /// <summary>
    /// Console font scaled down by the UI scale; each caller disposes the returned font.
    /// </summary>
    private Font ExpressionFont()
    {
      Font family = GH_FontServer.Console;
      return GH_FontServer.NewFont(family.FontFamily, (float) ((double) GH_FontServer.Console.Size / (double) GH_GraphicsUtil.UiScale));
    }

    /// <summary>
    /// Adds itself first, then the attributes of every parameter on both sides.
    /// </summary>
    public override void AppendToAttributeTree(List<IGH_Attributes> attributes)
    {
      attributes.Add(this);
      checked
      {
        IEnumerator<IGH_Param> enumerator = base.Owner.Params.GetEnumerator();
        try
        {
          while (enumerator.MoveNext())
            enumerator.Current.Attributes.AppendToAttributeTree(attributes);
        }
        finally
        {
          if (enumerator != null)
            enumerator.Dispose();
        }
      }
    }

    /// <summary>
    /// Inner box with its left 10 units cut off; X grows by 10 and Width shrinks by 10, so the
    /// right edge stays in place.
    /// </summary>
    private Rectangle ExpressionBounds
    {
      get
      {
        checked
        {
          Rectangle rectangle = GH_Convert.ToRectangle(this.m_innerBounds);
          rectangle.X = rectangle.X + 10;
          rectangle.Width = rectangle.Width - 10;
          return rectangle;
        }
      }
    }

    /// <summary>
    /// Only a double-click inside the text box opens the editor; anywhere else falls back to the
    /// base behaviour.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
      if (((RectangleF) this.ExpressionBounds).Contains(e.CanvasLocation))
      {
        Component.ShowExpressionEditor();
        return GH_ObjectResponse.Handled;
      }
      return base.RespondToMouseDoubleClick(sender, e);
    }

    /// <summary>
    /// The Objects channel draws only when the bounds are visible within a margin of 10; the Wires
    /// channel is left to the base class and other channels draw nothing.
    /// </summary>
    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
      switch (channel)
      {
        case GH_CanvasChannel.Objects:
          RectangleF bounds = this.Bounds;
          bool visible = canvas.Viewport.IsVisible(ref bounds, 10.0f);
          this.Bounds = bounds;
          if (visible)
          {
            graphics.SmoothingMode = SmoothingMode.HighQuality;
            GH_Palette gh_Palette = GH_Palette.Normal;
            // Warning and error levels pick matching palettes; any other level keeps Normal.
            switch (base.Owner.RuntimeMessageLevel)
            {
              case GH_RuntimeMessageLevel.Warning:
                gh_Palette = GH_Palette.Warning;
                break;
              case GH_RuntimeMessageLevel.Error:
                gh_Palette = GH_Palette.Error;
                break;
            }
            GH_Capsule gh_Capsule = GH_Capsule.CreateCapsule(this.Bounds, gh_Palette);
            using (List<IGH_Param>.Enumerator enumerator = base.Owner.Params.Input.GetEnumerator())
            {
              while (enumerator.MoveNext())
              {
                IGH_Param current = enumerator.Current;
                gh_Capsule.AddInputGrip(current.Attributes.InputGrip.Y);
              }
            }
            // The left edge is jagged when there are no inputs.
            gh_Capsule.SetJaggedEdges(base.Owner.Params.Input.Count == 0, false);
            gh_Capsule.AddOutputGrip(base.Owner.Params.Output[0].Attributes.OutputGrip.Y);
            gh_Capsule.Render(graphics, this.Selected, base.Owner.Locked, base.Owner.Hidden);
            GH_PaletteStyle impliedStyle = GH_CapsuleRenderEngine.GetImpliedStyle(gh_Capsule.Palette, this.Selected, base.Owner.Locked, base.Owner.Hidden);
            GH_ComponentAttributes.RenderComponentParameters(canvas, graphics, base.Owner, impliedStyle);
            // Alpha goes from 0 to 255 as zoom goes from 0.5 to 0.8; at 5 or below the text box is
            // skipped. The fill uses 30% of that alpha.
            int alpha = GH_GraphicsUtil.BlendInteger(0.5, 0.8, 0, byte.MaxValue, canvas.Viewport.Zoom);
            if (alpha > 5)
            {
              var fillBrush = new SolidBrush(Color.FromArgb(System.Convert.ToInt32(0.3 * alpha), Color.White));
              var edgePen = new Pen(Color.FromArgb(alpha, impliedStyle.Edge));
              var textBrush = new SolidBrush(Color.FromArgb(alpha, impliedStyle.Text));
              checked
              {
                Rectangle rectangle = this.ExpressionBounds;
                graphics.FillRectangle(fillBrush, rectangle);
                graphics.DrawRectangle(edgePen, rectangle);
                // Crisp text only at exactly 100% zoom, smooth text otherwise.
                if (canvas.Viewport.Zoom == 1.0)
                  graphics.TextRenderingHint = GH_TextRenderingConstants.GH_CrispText;
                else
                  graphics.TextRenderingHint = GH_TextRenderingConstants.GH_SmoothText;
                var font = this.ExpressionFont();
                graphics.DrawString(Component.Expression, font, textBrush, rectangle, GH_TextRenderingConstants.CenterCenter);
                font.Dispose();
                fillBrush.Dispose();
                edgePen.Dispose();
                textBrush.Dispose();
              }
            }
            gh_Capsule.Dispose();
            // Draws the add and remove controls for variable parameters over the finished capsule.
            this.RenderVariableParameterUI(canvas, graphics);
            return;
          }
          return;
        case GH_CanvasChannel.Wires:
          base.Render(canvas, graphics, channel);
          return;
        default:
          return;
      }
    }

  }
}
