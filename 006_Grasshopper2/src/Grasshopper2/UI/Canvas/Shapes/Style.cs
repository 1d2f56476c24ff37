/*
 * An immutable drawing style for canvas shapes, holding a colour family, a doubling flag, a stroke
 * width and arrow settings, and storable through GrasshopperIO under the given IoId. Values change
 * only through the With* methods, which return a new instance. The style produces the Eto pens for
 * a shape: an outer pen and an optional contrasting inner pen.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;

namespace Grasshopper2.UI.Canvas.Shapes
{
  [IoId("00000000-54d3-4f3a-82eb-2e3330c2bf21")]
  public sealed class Style : IStorable
  {
    #region Constructors
    /// <summary>
    /// Stroke and arrow factor are clipped to 0..100, so a stroke of 150 becomes 100 and a negative
    /// one becomes 0.
    /// </summary>
    public Style(OpenColor.Family colour, bool doubling, float stroke, ArrowStyle arrowHead = ArrowStyle.None, float arrowFactor = 1f)
    {
      Colour = colour;
      Double = doubling;
      Stroke = stroke.Clip(0f, 100f);
      ArrowHead = arrowHead;
      ArrowFactor = arrowFactor.Clip(0f, 100f);
    }

    public Style(IReader reader)
    {
      // Keys must match Store. The arrow factor is stored under the key ArrowSize, and enums are
      // stored as their integer values.
      Colour = (OpenColor.Family)reader.Integer32("Colour");
      Double = reader.Boolean("Double");
      Stroke = reader.Number32("Stroke");
      ArrowFactor = reader.Number32("ArrowSize");
      ArrowHead = (ArrowStyle)reader.Integer32("ArrowHead");
    }
    #endregion

    #region IStorable
    public void Store(IWriter writer)
    {
      writer.Integer32("Colour", (int)Colour);
      writer.Boolean("Double",   Double);
      writer.Number32("Stroke",  Stroke);
      writer.Number32("ArrowSize", ArrowFactor);
      writer.Integer32("ArrowHead",  (int)ArrowHead);
    }
    #endregion

    #region Public Properties
    public OpenColor.Family Colour { get; }
    public bool Double { get; }
    public float Stroke { get; }
    public ArrowStyle ArrowHead { get; }
    public float ArrowFactor { get; }
    /// <summary>
    /// Absolute arrow length in the same units as Stroke, e.g. factor 2 on stroke 3 gives 6.
    /// </summary>
    public float ArrowSize => ArrowFactor * Stroke;
    #endregion

    #region Helper Methods
    internal global::Eto.Drawing.Pen ToOuterPen(global::Eto.Drawing.Color background)
    {
      if (Stroke <= 0f) return null;
      global::Eto.Drawing.Color col;
      // Dark backgrounds (luminance below 0.5) get shade 3 and light ones get shade 7. ToInnerPen
      // swaps these so the inner line contrasts with the outer one.
      if (background.GetLuminance(LuminanceMetric.YCbCrPerceived) < 0.5f)
      {
        col = OpenColor.Create(Colour, 3);
      }
      else
      {
        col = OpenColor.Create(Colour, 7);
      }
      return new global::Eto.Drawing.Pen(col, Stroke)
      {
        LineCap  = global::Eto.Drawing.PenLineCap.Round,
        LineJoin = global::Eto.Drawing.PenLineJoin.Round
      };
    }
    internal global::Eto.Drawing.Pen ToInnerPen(global::Eto.Drawing.Color background)
    {
      if (!Double || Stroke <= 1f) return null;
      global::Eto.Drawing.Color col;
      if (background.GetLuminance(LuminanceMetric.YCbCrPerceived) < 0.5f)
      {
        col = OpenColor.Create(Colour, 7);
      }
      else
      {
        col = OpenColor.Create(Colour, 3);
      }
      // Inner width is the stroke minus half of it, with the amount removed capped at 4: stroke 6
      // gives 3 and stroke 10 gives 6. Strokes of 1 or less, or an undoubled style, give no inner
      // pen.
      return new global::Eto.Drawing.Pen(col, Stroke - Math.Min(4f, Stroke / 2f))
      {
        LineCap = global::Eto.Drawing.PenLineCap.Round,
        LineJoin = global::Eto.Drawing.PenLineJoin.Round
      };
    }
    #endregion

    #region Methods
    public Style WithColour(OpenColor.Family colour)
    {
      // Returns the same instance when nothing changes; otherwise the new value goes through the
      // clipping constructor.
      if (colour == Colour) return this;
      return new Style(colour, Double, Stroke, ArrowHead, ArrowFactor);
    }
    public Style WithDoubling(bool doubling)
    {
      if (doubling == Double) return this;
      return new Style(Colour, doubling, Stroke, ArrowHead, ArrowFactor);
    }
    public Style WithEdgeStroke(float stroke)
    {
      if (stroke == Stroke) return this;
      return new Style(Colour, Double, stroke, ArrowHead, ArrowFactor);
    }
    public Style WithArrowHead(ArrowStyle head)
    {
      if (head == ArrowHead) return this;
      return new Style(Colour, Double, Stroke, head, ArrowFactor);
    }
    public Style WithArrowSize(float size)
    {
      if (size == ArrowFactor) return this;
      return new Style(Colour, Double, Stroke, ArrowHead, size);
    }
    #endregion
  }
}
