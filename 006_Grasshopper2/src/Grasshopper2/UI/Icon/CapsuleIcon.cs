/*
 * Draws a rounded slab with an optional inner icon. The frame is squared and a screen unit is
 * derived from it and the size hint. The slab body and apex are filled with shades of one resolved
 * colour and the body is outlined. The inner icon is then drawn into the apex area.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon.Vector;

namespace Grasshopper2.UI.Icon
{
  [SuppressMessage("Performance", "CA1812", Justification = "Used in the Skinning Class")]
  internal sealed class CapsuleIcon : AbstractIcon
  {
    public CapsuleIcon(IIcon icon, Kel fill, float sizeHint)
      : base(IconType.Code)
    {
      this.Colour = fill;
      this.SizeHint = sizeHint;
      this.InternalIcon = icon;
    }

    private Kel Colour { get; }
    private IIcon InternalIcon { get; }
    private float SizeHint { get; }

    protected override void DrawInternal(IconContext context)
    {
      // Frames of two pixels or less draw nothing at all, including the inner icon.
      if (context.FrameVisualSize <= 2f) return;

      var frame = context.Frame.ToInnerSquare();

      // Example: a 24 pixel square with a hint of 12 gives a unit of 2, so the slab arguments are
      // 4 and 6; the 0.5 floor stops tiny frames from collapsing.
      float screenUnit = frame.Height / this.SizeHint;
      screenUnit = Math.Max(screenUnit, 0.5f);

      var slab = new SlabF(frame, screenUnit * 2, screenUnit * 3);
      var shade = new Skinning.Shade(this.Colour.Resolve(context));
      using (var slabPath = slab.FormPath)
      using (var applePath = slab.ApexPath)
      {

        // Draw the main slab and apex
        context.Context.Graphics.FillPath(shade.Slab, slabPath);
        context.Context.Graphics.FillPath(shade.Apex, applePath);

        // Calculate edge width and draw edge
        int edge = Math.Max((int) screenUnit, 1);
        // The edge width truncates the unit with a one pixel minimum, so a unit of 2.7 gives a 2
        // pixel pen.
        using (var pen = new global::Eto.Drawing.Pen(shade.Edge, edge))
        {
          context.Context.Graphics.DrawPath(pen, slabPath);
        }
      }

      // Draw icon above everything else
      if (this.InternalIcon != null)
      {
        // The inner icon is given the largest square inside the apex, with the apex shade passed
        // along.
        var iconContext = context.Modify(slab.Apex.ToInnerSquare(), shade.Apex);
        this.InternalIcon.Draw(iconContext);
      }
    }
  }
}
