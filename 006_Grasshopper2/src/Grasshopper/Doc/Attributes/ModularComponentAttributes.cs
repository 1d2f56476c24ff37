/*
 * Lays out and draws a modular component, whose input and output parameters are grouped into
 * categories and may be partly hidden. Each override first asks GetModularLists for both lists and
 * falls back to the base behaviour when they are not available. Layout places only the visible
 * parameters and collapses hidden ones to empty rectangles at the pivot. Drawing paints a thin
 * category colour strip along each visible parameter, clipped to the capsule outline, before the
 * base foreground. It then cuts notch separators into the edge wherever the category changes
 * between consecutive visible parameters.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper.Components;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters;
using Grasshopper.Parameters.Attributes;
using Grasshopper.UI;
using Grasshopper.UI.Primitives;
using Grasshopper.UI.Skinning;
using Grasshopper.Undo;

namespace Grasshopper.Doc.Attributes
{
  internal sealed class ModularComponentAttributes : ComponentAttributes
  {
    public ModularComponentAttributes(ModularComponent component) : base(component)
    {
    }

    private ModularList _modularInputs;
    private ModularList _modularOutputs;

    /// <summary>
    /// Reads the lists from the owner on every call until both are non-null, then caches them, so
    /// later calls always succeed. If only one list exists, nothing is cached and false is
    /// returned.
    /// </summary>
    private bool GetModularLists(out ModularList input, out ModularList output)
    {
      input  = _modularInputs  ?? ((ModularComponent)Owner).ModularInputs;
      output = _modularOutputs ?? ((ModularComponent)Owner).ModularOutputs;

      if (input != null && output != null)
      {
        _modularInputs  = input;
        _modularOutputs = output;
        return true;
      }
      return false;
    }

    protected override void LayoutCentralBox(FontDescription font)
    {
      if (GetModularLists(out var input, out var output))
        LayoutCentralBox(font, input.VisibleCount, output.VisibleCount);
      else
        base.LayoutCentralBox(font);
    }

    protected override void LayoutInputParameters(FontDescription font)
    {
      if (GetModularLists(out var input, out _))
      {
        LayoutInputParameters(font, input.VisibleParameters, input.VisibleCount);

        // Hidden parameters still get bounds, a zero-size rectangle at the pivot, so they have no
        // area on the canvas.
        foreach (IParameter parameter in input.HiddenParameters)
        {
          if (((IDocumentObject)parameter).Attributes is InputParameterAttributes att)
            att.AssignBounds(new RectangleF(Pivot, SizeF.Empty));
        }
      }
      else
        base.LayoutInputParameters(font);
    }

    protected override void LayoutOutputParameters(FontDescription font)
    {
      if (GetModularLists(out _, out var output))
      {
        LayoutOutputParameters(font, output.VisibleParameters, output.VisibleCount);

        foreach (IParameter parameter in output.HiddenParameters)
        {
          if (((IDocumentObject)parameter).Attributes is OutputParameterAttributes att)
            att.AssignBounds(new RectangleF(Pivot, SizeF.Empty));
        }
      }
      else
        base.LayoutOutputParameters(font);
    }

    protected override void DrawForeground(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      if (GetModularLists(out var input, out var output))
      {
        ColourInputCategories(context, capsule, input);
        ColourOutputCategories(context, capsule, output);
      }

      // The strips are drawn before the base foreground, so the base drawing lies on top of them.
      base.DrawForeground(context, skin, capsule, shade);
    }

    protected override void DrawForegroundDecorations(Context context, Skin skin, Capsule capsule, Shade shade)
    {
      if (GetModularLists(out var input, out var output))
      {
        DrawInputSeparators(context, shade, input);
        DrawOutputSeparators(context, shade, output);
      }
    }

    /// <summary>
    /// Sets how far a separator notch reaches into the capsule, and half its vertical extent.
    /// </summary>
    private const int NotchRadius = 4;

    private void ColourInputCategories(Context context, Capsule capsule, ModularList input)
    {
      if (Owner.Parameters.InputCount == 0) return;
      // The clip keeps the strips inside the capsule outline; it is reset afterwards so later
      // drawing is not clipped.
      using (GraphicsPath path = capsule.Slab.ApexPath)
      {
        context.Graphics.SetClip(path);
        foreach (IParameter parameter in input.VisibleParameters)
        {
          if (ModularList.ResolveColour(parameter, out Color category))
          {
            RectangleF bounds = parameter.Attributes.Bounds;
            bounds.Width = 3; // '3' common with native behaviour.
            context.Graphics.FillRectangle(category, bounds);
          }
        }

        context.Graphics.ResetClip();
      }
    }

    private void ColourOutputCategories(Context context, Capsule capsule, ModularList output)
    {
      if (Owner.Parameters.OutputCount == 0) return;
      using (GraphicsPath path = capsule.Slab.ApexPath)
      {
        context.Graphics.SetClip(path);
        foreach (IParameter parameter in output.VisibleParameters)
        {
          if (ModularList.ResolveColour(parameter, out Color category))
          {
            RectangleF bounds = parameter.Attributes.Bounds;
            // For example, Right = 100 gives X = 97 and, with width 3, a strip from 97 to 100
            // along the right edge.
            bounds.X = bounds.Right - NotchRadius + 1; // A little overlap to the left.
            bounds.Width = 3; // '3' common with native behaviour.
            context.Graphics.FillRectangle(category, bounds);
          }
        }

        context.Graphics.ResetClip();
      }
    }

    private void DrawInputSeparators(Context context, Shade shade, ModularList input)
    {
      // The VisibleCount check also protects the First() call below, which would throw on an empty
      // sequence.
      if (Owner.Parameters.InputCount <= 1 || input.VisibleCount == 0) return;
      // Seeding with the first parameter's category means no notch is drawn above the first
      // visible parameter.
      ModularList.ResolveCategory(input.VisibleParameters.First(), out string last);

      foreach (IParameter parameter in input.VisibleParameters)
      {
        ModularList.ResolveCategory(parameter, out string category);
        // A notch is drawn only where the category differs from the previous visible one;
        // categories A, A, B, B, A give notches above the third and fifth parameters.
        if (string.Equals(last, category, StringComparison.Ordinal)) continue;
        last = category;

        RectangleF bounds = parameter.Attributes.Bounds;

        // Example: Left = 10 and Top = 50 give left = 10.49, joinX = 14.49, joinYPlus = 49, joinY
        // = 51, joinYMinus = 45 and end = 55, so the notch spans y 45 to 55 and reaches 4 units
        // inward between y 49 and 51.
        float left = bounds.Left + 0.49f; // Side-step anti-aliasing edge.
        float joinX = left + NotchRadius;
        float joinYPlus = bounds.Top - 1;
        float joinY = joinYPlus + 2;
        float joinYMinus = joinYPlus - NotchRadius;
        float end = joinY + NotchRadius;

        using (GraphicsPath notch = new GraphicsPath())
        {
          // The three arcs run from the edge inward to the join, down across it, and back out to
          // the edge; the closed shape is filled with the edge colour.
          notch.AddArc(new PointF(left, joinYMinus), new PointF(joinX, joinYPlus), new SizeF(0, 1));
          notch.AddArc(new PointF(joinX, joinYPlus), new PointF(joinX, joinY), new SizeF(1, 0));
          notch.AddArc(new PointF(joinX, joinY), new PointF(left, end), new SizeF(-1, 0));
          context.Graphics.FillPath(shade.Edge, notch);
        }
      }
    }

    private void DrawOutputSeparators(Context context, Shade shade, ModularList output)
    { 
      if (Owner.Parameters.OutputCount <= 1 || output.VisibleCount == 0) return;
      ModularList.ResolveCategory(output.VisibleParameters.First(), out string last);

      foreach (IParameter parameter in output.VisibleParameters)
      {
        ModularList.ResolveCategory(parameter, out string category);
        if (string.Equals(last, category, StringComparison.Ordinal)) continue;
        last = category;

        RectangleF bounds = parameter.Attributes.Bounds;

        // Mirrors the input notch on the right edge, reaching inward towards smaller x; the
        // literal 4 below has the same value as NotchRadius.
        float right = bounds.Right - 0.49f;
        float joinX = right - NotchRadius;
        float joinYPlus = bounds.Top - 1;
        float joinY = joinYPlus + 2;
        float joinYMinus = joinYPlus - 4;
        float end = joinY + NotchRadius;

        using (GraphicsPath notch = new GraphicsPath())
        {
          notch.AddArc(new PointF(right, joinYMinus), new PointF(joinX, joinYPlus), new SizeF(0, 1));
          notch.AddArc(new PointF(joinX, joinYPlus), new PointF(joinX, joinY), new SizeF(-1, 0));
          notch.AddArc(new PointF(joinX, joinY), new PointF(right, end), new SizeF(1, 0));
          context.Graphics.FillPath(shade.Edge, notch);
        }
      }
    }
  }
}
