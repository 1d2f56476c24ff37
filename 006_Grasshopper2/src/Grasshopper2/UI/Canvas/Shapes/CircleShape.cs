/*
 * Represents a canvas circle given by a centre point and a second point on its rim, whose distance
 * from the centre sets the radius. Two grips edit those points, and dragging or translating
 * returns a new CircleShape.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Canvas.Shapes
{
  [IoId("00000000-fe3b-4d29-86dd-de7b4eb8414b")]
  public sealed class CircleShape : IShape, IStorable
  {
    public CircleShape(PointF centre, PointF radius)
    {
      Centre = centre;
      Radius = radius;
      // Radius holds a point, not a length, so Centre (0,0) with Radius (3,4) gives a circle of
      // radius 5.
      Circle = new CircleF(Centre, Centre.Distance(Radius));

      Nomen = new Nomen("Circle", "A circle defined by centre and radius points.");
    }

    /// <summary>
    /// Only the two points are read and written; chaining to the main constructor rebuilds Circle
    /// from them.
    /// </summary>
    public CircleShape(IReader reader) : this(
    reader.EtoPointF("Centre"),
    reader.EtoPointF("Radius"))
    { }

    public void Store(IWriter writer)
    {
      writer.EtoPointF("Centre", Centre);
      writer.EtoPointF("Radius", Radius);
    }

    public Nomen Nomen { get; }
    public RectangleF Bounds(Style style)
      => Circle.Bounds.AdjustSides(style.Stroke / 2.0F);

    public PointF Centre { get; }
    public PointF Radius { get; }
    public CircleF Circle { get; }

    /// <summary>
    /// Hits are tested against the circle alone, because this shape has no arrow heads.
    /// </summary>
    public bool Coincident(PointF location, Style style)
    {
      if (ShapeUtilities.Coincidence(Circle, location, style.Stroke))
        return true;

      return false;
    }

    public Grip[] Grips
      => new Grip[]
      {
        new Grip(0,Centre, GripShape.Round, "Circle Centre", "Controls the centre point of the circle."),
        new Grip(1,Radius, GripShape.Round, "Circle Radius", "Controls the radius of the circle.", 0),
      };
    public IShape DragGrips(Grip[] grips)
    {
      var a = Centre; var b = Radius;
      foreach (var grip in grips)
      {
        if (grip.Index == 0) { a = grip.Location; }
        else if (grip.Index == 1) { b = grip.Location; }
      }
      return new CircleShape(a, b);
    }
    /// <summary>
    /// Moving both points by the same offset keeps the radius unchanged.
    /// </summary>
    public IShape Translate(float dx, float dy) => new CircleShape(Centre.Move(dx, dy), Radius.Move(dx, dy));

    public void DrawShape(Graphics graphics, Color background, Style style)
    {
      // The inner pen draws over the outer one, and either is skipped when the style gives null.
      using (var pen = style.ToOuterPen(background))
      {
        if (pen is not null)
        {
          graphics.DrawCircle(pen, Circle);
        }
      }
      using (var pen = style.ToInnerPen(background))
      {
        if (pen is not null)
        {
          graphics.DrawCircle(pen, Circle);
        }
      }
    }
  }
}
