/*
 * Places the named slider for one scalar argument and supplies the shapes for drawing a balloon
 * around it. Setting Pivot moves the layout box, which is centred horizontally on the pivot and
 * hangs below it, and passes the padded box on to the slider. The other rectangles are derived
 * from the pivot on each read. The static helpers turn a rectangle into rounded slabs, a small
 * triangular tip and a closed outline path.
 */
using Eto.Drawing;
using Grasshopper.UI.Slider;
using GrasshopperIO;
using System;
using Grasshopper.Extensions;

namespace Grasshopper.UI.Graphing
{
  internal sealed class ScalarLayout
  {
    internal const int Spacing = 5;
    internal const int Padding = 10;
    internal const int SliderWidth = 180;
    internal const int TotalHeight = 20;
    internal const int TotalWidth = SliderWidth + 20;
    internal const int HalfWidth = 100;

    private Point _pivot;

    public ScalarLayout(ScalarArgument scalar)
    {
      Scalar = scalar ?? throw new ArgumentNullException(nameof(scalar));
      // The doubled braces escape to a literal {0}, so the slider gets a format such as "Name:
      // {0}" to fill with its value.
      Slider = new Slider.Slider(scalar.Number) { Format = $"{scalar.Nomen.Name}: {{0}}" };
    }

    public ScalarArgument Scalar { get; }
    public Slider.Slider Slider { get; }

    public Point Pivot
    {
      get => _pivot;
      set
      {
        // An unchanged pivot returns early, so the slider bounds are only reassigned when the
        // pivot actually moves.
        if (value.Equals(_pivot))
          return;
        _pivot = value;
        Slider.Bounds = SliderBounds;
      }
    }

    public Rectangle Bounds
    {
      get
      {
        // With pivot (300, 40) this gives x 200, y 40, width 200 and height 20, so the box spans
        // 200 to 400 and is centred on the pivot.
        return new Rectangle(
          _pivot.X - HalfWidth,
          _pivot.Y,
          TotalWidth,
          TotalHeight);
      }
    }

    public Rectangle SliderBounds
    {
      get { return Bounds.AdjustSides(-Padding, 0); }
    }

    public Rectangle LinkBounds
    {
      get
      {
        // Gives a 10 by 10 square centred one pixel to the right of the middle of the box's right
        // edge.
        return Rectangle.FromCenter(
          Bounds.MiddleRight.Move(1, 0),
          new Size(Padding, Padding));
      }
    }

    public static SlabF Balloon(Rectangle bounds)
    {
      return new SlabF(bounds, 3f, 3f);
    }

    public static SlabF Content(Rectangle bounds)
    {
      bounds = bounds.AdjustSides(-10, 0);
      return new SlabF(bounds, 3f, 0f);
    }

    public static PointF[] BalloonTip(SlabF balloon)
    {
      var p = balloon.Bounds.MiddleTop.ToPoint();

      return new PointF[]
      {
        p.Move(-6, +1),
        p.Move(+0, -5),
        p.Move(+6, +1)
      };
    }

    public static GraphicsPath BalloonOutline(SlabF balloon)
    {
      var bounds = balloon.Bounds;
      var r = new GraphicsPath();

      var pnt = bounds.MiddleTop;
      r.AddLines(new PointF[]
      {
        pnt.Move(-5,0),
        pnt.Move(0,-5),
        pnt.Move(5,0)
      });

      r.AddArcUpperRight(bounds, balloon.Corners.UpperRight);
      r.AddArcLowerRight(bounds, balloon.Corners.LowerRight);
      r.AddArcLowerLeft(bounds, balloon.Corners.LowerLeft);
      r.AddArcUpperLeft(bounds, balloon.Corners.UpperLeft);
      r.CloseFigure();

      return r;
    }
  }
}
