// Stand-in for the older node editor's SDK: canvas attributes of a component: an inner box with the
// input parameters stacked on its left and the outputs on its right. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Attributes
{
  public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
  {
    private const float ParamHeight = 20f;
    private const float ParamWidth = 30f;

    protected RectangleF m_innerBounds;

    public GH_ComponentAttributes(IGH_Component component) : base(component) { }

    protected override void Layout()
    {
      // Box sizes here are fixed, 20 units for each parameter row and a 24-unit-wide inner box;
      // Grasshopper instead widens the parameter boxes to fit the parameter names.
      float height = Math.Max(Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count) * ParamHeight, 24f);
      m_innerBounds = new RectangleF(Pivot.X - 12f, Pivot.Y - 0.5f * height, 24f, height);
      LayoutInputParams(Owner, m_innerBounds);
      LayoutOutputParams(Owner, m_innerBounds);
      Bounds = LayoutBounds(Owner, m_innerBounds);
    }

    public static void LayoutInputParams(IGH_Component owner, RectangleF componentBox) => Stack(owner.Params.Input, componentBox.Left - ParamWidth, componentBox);

    public static void LayoutOutputParams(IGH_Component owner, RectangleF componentBox) => Stack(owner.Params.Output, componentBox.Right, componentBox);

    private static void Stack(List<IGH_Param> parameters, float left, RectangleF componentBox)
    {
      float height = parameters.Count == 0 ? 0f : componentBox.Height / parameters.Count;
      for (int i = 0; i < parameters.Count; i++)
        parameters[i].Attributes.Bounds = new RectangleF(left, componentBox.Top + i * height, ParamWidth, height);
    }

    public static RectangleF LayoutBounds(IGH_Component owner, RectangleF componentBox)
    {
      var bounds = componentBox;
      foreach (var param in owner.Params)
        bounds = RectangleF.Union(bounds, param.Attributes.Bounds);
      return bounds;
    }

    /// <summary>
    /// Draws nothing in this stub, whereas Grasshopper draws the parameter names and grips here.
    /// </summary>
    public static void RenderComponentParameters(GH_Canvas canvas, Graphics graphics, IGH_Component owner, GH_PaletteStyle style) { }

    protected void RenderVariableParameterUI(GH_Canvas canvas, Graphics graphics) { }
  }
}
