/*
 * Shows a small disc beside a component's parameters that adds a parameter at an insertion slot or
 * removes the parameter at an index, on the input or output side. Move places the Pivot against
 * the bounds of the neighbouring parameter. Draw sizes the disc from the skin's fade and from
 * Range, stores it in Disc, and paints scratch sparkles under a plus or minus glyph. MouseEnter
 * adds a sparkle tracing where the change applies, and MouseLeave erases the sparkles; Draw drops
 * each one once it has stopped sparkling. Directions describes the target position in English.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Grasshopper.Components;
using Grasshopper.Extensions;
using Grasshopper.UI.Skinning;
using Grasshopper.UI.Sparkles;

namespace Grasshopper.Doc.Attributes;

internal sealed class ParameterZuiButton
{
    private const int OffsetX = 0;
    private const int OffsetY = 0;

    private const int RadiusSmall = 3;
    private const int RadiusLarge = 4;
    /// <summary>
    /// A Range below this value enlarges the disc in Draw.
    /// </summary>
    private const int RadiusRange = 8;

    private bool _hover;
    /// <summary>
    /// Sparkles are added on hover and erased on leave, but they stay in this list until
    /// DrawScratches finds them no longer sparkling.
    /// </summary>
    private readonly List<ScratchSparkle> _scratches = new();

    public static ParameterZuiButton AddInput(int index)
    {
      return new ParameterZuiButton(true, Side.Input, index);
    }

    public static ParameterZuiButton AddOutput(int index)
    {
      return new ParameterZuiButton(true, Side.Output, index);
    }

    public static ParameterZuiButton RemoveInput(int index)
    {
      return new ParameterZuiButton(false, Side.Input, index);
    }

    public static ParameterZuiButton RemoveOutput(int index)
    {
      return new ParameterZuiButton(false, Side.Output, index);
    }

    /// <summary>
    /// Range starts as NaN, so Draw adds no proximity growth until a caller assigns a distance.
    /// </summary>
    public ParameterZuiButton(bool add, Side side, int index)
    {
      CreateParameter = add;
      Side = side;
      Index = index;

      Pivot = PointF.Empty;
      Range = float.NaN;
    }

    public int Index { get; }
    public Side Side { get; }
    public bool CreateParameter { get; }
    public bool RemoveParameter => !CreateParameter;
    /// <summary>
    /// Draw writes this on every call and sets it to CircleF.Unset when the radius falls below 1.
    /// </summary>
    public CircleF Disc { get; set; }
    public PointF Pivot { get; set; }
    public float Range { get; set; }

    /// <summary>
    /// For an add, Index is an insertion slot from 0 to the count, and the phrase names the
    /// neighbours on either side. For a remove, Index is the parameter itself.
    /// </summary>
    public string Directions(Component component)
    {
      if (CreateParameter && Side == Side.Input)
      {
        var inputCount = component.Parameters.InputCount;
        // An empty side names no neighbouring parameter.
        if (inputCount == 0)
        {
          return "as the first input";
        }

        if (Index==0)
        {
          return $"before the '{component.Parameters.Input(0).DisplayName}' input";
        }

        if (Index == inputCount)
        {
          return $"after the '{component.Parameters.Input(inputCount-1).DisplayName}' input";
        }

        // With inputs A, B, C and Index 2, this reads Input(1) and Input(2) and gives "between the
        // 'B' and 'C' inputs".
        return $"between the '{component.Parameters.Input(Index - 1).DisplayName}' and '{component.Parameters.Input(Index).DisplayName}' inputs";
      }

      if (CreateParameter && Side == Side.Output)
      {
        var outputCount = component.Parameters.OutputCount;
        if (outputCount == 0)
        {
          return "as the first output";
        }

        if (Index==0)
        {
          return $"before the '{component.Parameters.Output(0).DisplayName}' output";
        }

        if (Index == outputCount)
        {
          return $"after the '{component.Parameters.Output(outputCount-1).DisplayName}' output";
        }

        return $"between the '{component.Parameters.Output(Index - 1).DisplayName}' and '{component.Parameters.Output(Index).DisplayName}' outputs";
      }

      if (!CreateParameter && Side == Side.Input)
      {
        // Index is zero-based, so Index 0 becomes the ordinal of 1.
        return $"{(Index+1).ToEnglishOrdinal().ToLowerInvariant()} input parameter '{component.Parameters.Input(Index).DisplayName}'";
      }

      if (!CreateParameter && Side == Side.Output)
      {
        return $"{(Index+1).ToEnglishOrdinal().ToLowerInvariant()} output parameter '{component.Parameters.Output(Index).DisplayName}'";
      }

      // Reached only when Side is neither Input nor Output.
      throw new InvalidOperationException();
    }

    /// <summary>
    /// Reads the current parameter bounds, so call it after the parameters are laid out and before
    /// Draw.
    /// </summary>
    public void Move(Component component)
    {
      if (Side == Side.Input)
      {
        if (CreateParameter)
        {
          MoveCreateInput(component);
        }
        else
        {
          MoveRemoveInput(component);
        }
      }
      else
      {
        if (CreateParameter)
        {
          MoveCreateOutput(component);
        }
        else
        {
          MoveRemoveOutput(component);
        }
      }
    }

    /// <summary>
    /// Slot Index equal to the count has no parameter after it, so the pivot goes to the
    /// bottom-right corner of the last input. Any other slot uses the top-right corner of the input
    /// at that slot, which is the boundary between neighbours. The first branch reads Input(Index -
    /// 1), so it expects at least one input.
    /// </summary>
    private void MoveCreateInput(Component component)
    {
      if (Index == component.Parameters.InputCount)
      {
        var bounds = component.Parameters.Input(Index - 1).Attributes.Bounds;
        Pivot = bounds.BottomRight.Move(OffsetX, OffsetY);
      }
      else
      {
        var bounds = component.Parameters.Input(Index).Attributes.Bounds;
        Pivot = bounds.TopRight.Move(OffsetX, OffsetY);
      }
    }

    /// <summary>
    /// A removal points at the vertical middle of the parameter's right edge.
    /// </summary>
    private void MoveRemoveInput(Component component)
    {
      var bounds = component.Parameters.Input(Index).Attributes.Bounds;
      Pivot = bounds.MiddleRight.Move(OffsetX, OffsetY);
    }

    /// <summary>
    /// Outputs mirror the input logic, using the left corners of the output bounds.
    /// </summary>
    private void MoveCreateOutput(Component component)
    {
      if (Index == component.Parameters.OutputCount)
      {
        var bounds = component.Parameters.Output(Index - 1).Attributes.Bounds;
        Pivot = bounds.BottomLeft.Move(OffsetX, OffsetY);
      }
      else
      {
        var bounds = component.Parameters.Output(Index).Attributes.Bounds;
        Pivot = bounds.TopLeft.Move(OffsetX, OffsetY);
      }
    }

    private void MoveRemoveOutput(Component component)
    {
      var bounds = component.Parameters.Output(Index).Attributes.Bounds;
      Pivot = bounds.MiddleLeft.Move(OffsetX, OffsetY);
    }

    /// <summary>
    /// Radius = 3 × Zuis fade, plus (8 − Range) / 8 when Range is known and under 8. For example,
    /// fade 1 and Range 4 give 3 + 0.5 = 3.5. Fade 0.2 with no Range gives 0.6, which is below 1,
    /// so nothing is drawn.
    /// </summary>
    public void Draw(Context context, Skin skin, Shade shade)
    {
      var big = RadiusSmall * skin.Fades.Zuis;
      if (!float.IsNaN(Range) && Range < RadiusRange)
      {
        var fraction = RadiusRange - Range;
        big += fraction / RadiusRange;
      }

      if (big < 1)
      {
        Disc = CircleF.Unset;
        return;
      }

      Disc = new CircleF(Pivot, big);

      // Scratches are drawn first so the disc paints over them.
      DrawScratches(context, skin, shade);

      // Stroke width scales with the radius: a radius of 3 gives a 1-unit pen.
      using var pen = new Pen(shade.Apex, Disc.Radius / RadiusSmall) { LineCap = PenLineCap.Round };

      if (CreateParameter)
      {
        context.Graphics.FillCircle(shade.Text, Disc);
        // Two crossed strokes make a plus; the removal branch below draws only the first stroke, a
        // minus.
        context.Graphics.DrawLine(pen, Disc.PointIn(0, 0.6f), Disc.PointIn(180, 0.6f));
        context.Graphics.DrawLine(pen, Disc.PointIn(90, 0.6f), Disc.PointIn(270, 0.6f));
      }
      else
      {
        context.Graphics.FillCircle(shade.Text, Disc);
        context.Graphics.DrawLine(pen, Disc.PointIn(0, 0.6f), Disc.PointIn(180, 0.6f));
      }
    }

    /// <summary>
    /// The loop runs backwards so RemoveAt does not shift items not yet visited. The colour is
    /// green for add and red for remove.
    /// </summary>
    private void DrawScratches(Context context, Skin skin, Shade shade)
    {
      var color = CreateParameter ? Colors.MediumSeaGreen : Colors.Crimson;
      for (var i = _scratches.Count - 1; i >= 0; i--)
      {
        _scratches[i].Draw(context, color, 2);

        if (!_scratches[i].Sparkling)
        {
          _scratches.RemoveAt(i);
        }
      }
    }

    public void MouseEnter(Components.Component owner)
    {
      // Repeated enter events while already hovering add no further sparkles.
      if (_hover)
      {
        return;
      }

      _hover = true;

      if (CreateParameter)
      {
        MouseEnterAdd(owner);
      }
      else
      {
        MouseEnterRemove(owner);
      }
    }

    /// <summary>
    /// Slot 0 traces the top edge of the first parameter. Any other slot traces the bottom edge of
    /// the parameter just before it, which is the line where the new parameter would appear.
    /// </summary>
    private void MouseEnterAdd(Components.Component owner)
    {
      LineF edge;
      if (Index == 0)
      {
        if (Side == Side.Input)
        {
          edge = owner.Parameters.Input(0).Attributes.Bounds.Edge(RectangleEdge.Top, preferReal: true);
        }
        else
        {
          edge = owner.Parameters.Output(0).Attributes.Bounds.Edge(RectangleEdge.Top, preferReal: true);
        }
      }
      else
      {
        if (Side == Side.Input)
        {
          edge = owner.Parameters.Input(Index - 1).Attributes.Bounds.Edge(RectangleEdge.Bottom);
        }
        else
        {
          edge = owner.Parameters.Output(Index - 1).Attributes.Bounds.Edge(RectangleEdge.Bottom);
        }
      }

      edge = edge.Extend(-2, -2);
      _scratches.Add(new ScratchSparkle(edge, 1.5f, 5f));
    }

    /// <summary>
    /// The sparkle outlines the whole parameter that would be removed, inset by 2 on each side.
    /// </summary>
    private void MouseEnterRemove(Components.Component owner)
    {
      RectangleF bounds;
      if (Side == Side.Input)
      {
        bounds = owner.Parameters.Input(Index).Attributes.Bounds;
      }
      else
      {
        bounds = owner.Parameters.Output(Index).Attributes.Bounds;
      }

      bounds = bounds.AdjustSides(-2);
      _scratches.Add(new ScratchSparkle(bounds, 5f));
    }

    /// <summary>
    /// Only erases the sparkles; DrawScratches removes them from the list later.
    /// </summary>
    public void MouseLeave()
    {
      if (_hover)
      {
        _hover = false;

        foreach (var scratch in _scratches)
        {
          scratch.Erase();
        }
      }
    }
}
