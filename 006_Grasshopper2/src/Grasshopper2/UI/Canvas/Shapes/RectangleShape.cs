/*
 * Represents an axis-aligned canvas rectangle spanned by two corner points A and B, given in any
 * order. The normalised Rectangle is built from them on construction. Grips 0 and 1 move A and B,
 * returning a new RectangleShape.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;
using System;

namespace Grasshopper2.UI.Canvas.Shapes
{
  [IoId("00000000-751d-4c4f-a2e8-d5a42a82316e")]
  public sealed class RectangleShape : IShape, IStorable
  {
    public RectangleShape(PointF a, PointF b)
    {
      A = a;
      B = b;
      // Min and max order the sides, so A (10,5) and B (2,8) give left 2, top 5, right 10 and
      // bottom 8.
      Rectangle = RectangleF.FromSides(Math.Min(A.X, B.X), Math.Min(A.Y, B.Y), Math.Max(A.X, B.X), Math.Max(A.Y, B.Y));

      Nomen = new Nomen("Rectangle", "An axis aligned rectangle defined by corner points.");
    }

    /// <summary>
    /// This constructor repeats the main constructor's setup instead of chaining to it, so any
    /// change there must be mirrored here. Only A and B are stored.
    /// </summary>
    public RectangleShape(IReader reader)
    {
      A = reader.EtoPointF("A");
      B = reader.EtoPointF("B");
      Rectangle = RectangleF.FromSides(Math.Min(A.X, B.X), Math.Min(A.Y, B.Y), Math.Max(A.X, B.X), Math.Max(A.Y, B.Y));

      Nomen = new Nomen("Rectangle", "An axis aligned rectangle defined by corner points.");
    }

    public void Store(IWriter writer)
    {
      writer.EtoPointF("A", A);
      writer.EtoPointF("B", B);
    }

    public Nomen Nomen { get; }
    public RectangleF Bounds(Style style)
      => Rectangle.AdjustSides(style.Stroke / 2.0F);

    public PointF A { get; }
    public PointF B { get; }
    public RectangleF Rectangle { get; }

    public bool Coincident(PointF location, Style style)
    {
      if (ShapeUtilities.Coincidence(Rectangle, location, style.Stroke))
        return true;

      return false;
    }

    public Grip[] Grips
      => new Grip[]
      {
        new Grip(0,A,GripShape.Round, "Rectangle Corner", "Controls one corner of the rectangle."),
        new Grip(1,B, GripShape.Round, "Rectangle.Corner", "Controls one corner of the rectangle."),
      };
    /// <summary>
    /// Only indices 0 and 1 matter, and a later grip wins on a repeated index.
    /// </summary>
    public IShape DragGrips(Grip[] grips)
    {
      var a = A; var b = B;
      foreach (var grip in grips)
      {
        if (grip.Index == 0) { a = grip.Location; }
        else if (grip.Index == 1) { b = grip.Location; }
      }
      return new RectangleShape(a, b);
    }
    public IShape Translate(float dx, float dy) => new RectangleShape(A.Move(dx, dy), B.Move(dx, dy));

    public void DrawShape(Graphics graphics, Color background, Style style)
    {
      // The inner pen draws over the outer one, each skipped when null.
      using (var pen = style.ToOuterPen(background))
      {
        if (pen is not null)
        {
          graphics.DrawRectangle(pen, Rectangle);
        }
      }
      using (var pen = style.ToInnerPen(background))
      {
        if (pen is not null)
        {
          graphics.DrawRectangle(pen, Rectangle);
        }
      }
    }
  }
}
