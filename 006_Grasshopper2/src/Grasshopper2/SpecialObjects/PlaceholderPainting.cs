using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Primitives;
using Grasshopper2.UI.Skinning;

namespace Grasshopper2.SpecialObjects
{
  /// <summary>
  /// The treatment shared by every stand-in for an object which could not be resolved: the ordinary
  /// interior fill with diagonal hatching over it, and the ordinary edge drawn dashed.
  /// </summary>
  internal static class PlaceholderPainting
  {
    /// <summary>Margin kept between the outline and the first and last stroke.</summary>
    private const float HatchInset = 3f;

    /// <summary>Spacing between consecutive parallel strokes, measured across the grain.</summary>
    private const float HatchSpacing = 6f;

    /// <summary>Width of the dashed edge.</summary>
    private const float EdgeThickness = 2.0f;

    /// <summary>Square root of two.</summary>
    private const float Sqrt2 = 1.4142135f;

    /// <summary>Draws the capsule, then the hatching and the dashed edge over it.</summary>
    internal static void DrawCapsule(Context context, Skin skin, Shade shade, Capsule capsule)
    {
      //The ordinary component plug rendering; the hatching and the dashed edge are then added over it.
      capsule.Draw(context.Graphics, Parts.Plugs, shade, skin);
      // Interior before edge so the dashed outline lies over the hatch.
      DrawInterior(context, shade, capsule);
      DrawEdge(context, shade, capsule);
    }

    internal static void DrawInterior(Context context, Shade shade, Capsule capsule)
    {
      SlabF slab = capsule.Slab;
      Graphics g = context.Graphics;

      //The ordinary interior fill, identical to what an undamaged capsule receives, so the interior
      //reads as part of the node rather than as a drawing done on top of it.
      g.FillPath(shade.Apex, slab.FormPath);

      //Diagonal strokes, kept inside an inset of the bounds.
      RectangleF area = slab.Bounds.AdjustSides(-4f);

      //Drawn halfway between the edge colour and the interior colour.
      using var stroke = new Pen(shade.Edge.MoveTo(shade.Apex, 0.5f, true), 2f) { LineCap = PenLineCap.Square };

      //Each stroke lies on the line x+y = c, its ends clamped to the area.
      float pitch = Sqrt2 * HatchSpacing;
      // c runs over x+y across the box; starting half a pitch in centres the strokes.
      float min = area.Left + area.Top, max = area.Right + area.Bottom;
      for (float c = min + 0.5f * pitch; c < max; c += pitch)
      {
        // Clamps y so that x=c-y stays within [Left, Right] and y stays within [Top, Bottom].
        float y0 = Math.Max(area.Top, c - area.Right);
        float y1 = Math.Min(area.Bottom, c - area.Left);
        if (y1 <= y0) continue; //The chord across the grain is empty: both ends fell outside the area.

        g.DrawLine(stroke, new PointF(c - y0, y0), new PointF(c - y1, y1));
      }
    }

    internal static void DrawEdge(Context context, Shade shade, Capsule capsule)
    {
      //The node's own outline, drawn dashed.
      using var edge = new Pen(shade.Edge, EdgeThickness);
      // Three units drawn, one gap, scaled by the pen width.
      edge.SetDash(new float[] { 3f, 1f });
      edge.LineCap = PenLineCap.Square;
      context.Graphics.DrawPath(edge, capsule.Slab.FormPath);
    }
  }
}
