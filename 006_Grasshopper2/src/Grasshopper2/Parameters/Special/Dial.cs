/*
 * Draws a circular dial for angle input and the numeric labels around its rim. The constructor
 * fixes how one label step of value maps to one step of visual arc, in either linear or arc-length
 * mode. DrawDisc paints a soft shadow, a fill tinted by layer, and an edge. DrawLabels snaps the
 * current angle to the value grid and walks outward from it in both directions, drawing one label
 * per step through DrawLabel until DrawLabel rejects a position that falls outside the visible
 * region.
 */
using System;
using Grasshopper2.Extensions;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types.Numeric;
using RectangleF = Eto.Drawing.RectangleF;
using PointF = Eto.Drawing.PointF;
using Color = Eto.Drawing.Color;
using Graphics = Eto.Drawing.Graphics;
using Font = Eto.Drawing.Font;
using Pen = Eto.Drawing.Pen;
using Math = System.Math;

namespace Grasshopper2.Parameters.Special
{
  /// <summary>
  /// Stores the fields that together describe a dial.
  /// </summary>
  internal readonly struct Dial
  {
    public Dial(CircleF disc, Angle valueIncrement, bool linear)
    {
      Disc = disc;
      ValueStep = valueIncrement;
      if (linear)
      {
        // In linear mode one value step takes exactly one step of arc, so value and angle move
        // together.
        AngleStep = ValueStep;
        Factor = 1;
      }
      else
      {
        // Otherwise each item spans 16 units of arc length. For example, radius 80 gives a
        // circumference of about 502.65, a size of about 31.4, and an AngleStep of about 11.46°.
        // With a ValueStep of 1°, Factor is about 0.087.
        var size = disc.Circumference / 16;
        AngleStep = Angle.FromDegrees(360f / size);
        Factor = valueIncrement.Radians / AngleStep.Radians;
      }
    }

    /// <summary>
    /// The disc of this dial, in gadget coordinates
    /// </summary>
    public CircleF Disc { get; }

    /// <summary>
    /// The factor between value and angle
    /// </summary>
    public double Factor { get; }

    /// <summary>
    /// The visual arc width of each "item"
    /// </summary>
    public Angle AngleStep { get; }

    /// <summary>
    /// The "value" width of each item
    /// </summary>
    public Angle ValueStep { get; }

    public void DrawDisc(Graphics graphics, Color edge, Color fill, int layer)
    {
      // Shadow alpha starts at 0.1 and is multiplied by 0.7 for each of the seven rings, while pen
      // width grows as 2i, so the outer rings are wider and fainter.
      var size = 0.1f;
      for (var i = 1; i < 8; ++i)
      {
        using (var rim = new Pen(new Color(0, 0, 0, size), 2 * i))
        {
          graphics.DrawCircle(rim, Disc.Offset(i));
        }
        size *= 0.7f;
      }

      // Layers 1, 2 and 3 move the fill 5%, 10% and 20% toward the edge colour; any other layer
      // keeps the fill as given.
      switch (layer)
      {
        case 1:
          fill = fill.MoveTo(edge, 0.05f);
          break;

        case 2:
          fill = fill.MoveTo(edge, 0.1f);
          break;

        case 3:
          fill = fill.MoveTo(edge, 0.2f);
          break;

        default:
          break;
      }

      graphics.FillCircle(fill, Disc);
      graphics.DrawCircle(edge, 1f, Disc);
    }

    // Draw the numbers that are visible on the dial, centred on the items:
    public void DrawLabels(Graphics graphics, RectangleF bounds, Angle angle, Font font, Color colour, ProtractorMode mode, Func<Angle, string> format)
    {
      var rim = Disc;

      // Reduces the label value according to the protractor mode before formatting, and falls back
      // to the angle's own ToString when no formatter is given.
      string Text(Angle α)
      {
        switch (mode)
        {
          case ProtractorMode.FullTurn:
            α = α.ReduceToFull();
            break;

          case ProtractorMode.HalfTurn:
            α = α.ReduceToHalf();
            break;
        }

        if (format is null) return α.ToString();
        return format(α);
      }

      bool Draw(Angle α, string υ) => DrawLabel(graphics, bounds, rim, υ, font, colour, (float)α.Degrees);

      // Labels sit 8 units inside the rim. Only the local copy changes, because Disc belongs to a
      // readonly struct.
      rim.Radius -= 8;

      // Snaps the angle to the nearest multiple of ValueStep. For example, with a step of 10° and
      // an angle of 23°, js is 20°.
      var js = Angle.FromDegrees(ValueStep.Degrees * Math.Round(angle.Degrees / ValueStep.Degrees));
      // Turns the value gap between the snapped label and the current angle into a visual arc. In
      // the example above with Factor 1, si is -3°.
      var si = (js - angle) / Factor;

      Draw(si, Text(js));

      // Up to 15 labels are drawn each way, and each direction stops at the first label DrawLabel
      // refuses.
      for (var i = 1; i < 16; ++i)
      {
        var ai = si + (i * AngleStep);
        var aj = js + (i * ValueStep);

        if (!Draw(ai, Text(aj))) break;
      }

      for (var i = 1; i < 16; ++i)
      {
        var ai = si - (i * AngleStep);
        var aj = js - (i * ValueStep);

        if (!Draw(ai, Text(aj))) break;
      }
    }

    private static bool DrawLabel(Graphics graphics, RectangleF bounds, CircleF disc, string label, Font font, Color colour, float angleInDegrees)
    {
      // The angle is negated before the rim point is found, so positive dial angles run the
      // opposite way to the circle's own parameter.
      var χ = disc.PointAt(-angleInDegrees);
      // Margins of 40 above and below and 50 to the left let labels that are partly visible still
      // be drawn. No right-hand limit is checked.
      if (χ.Y < bounds.Top - 40) return false;
      if (χ.Y > bounds.Bottom + 40) return false;
      if (χ.X < bounds.Left - 50) return false;

      const double r2d = 180 / Math.PI;

      // The direction from the centre is recomputed from the actual point, and it sets both the
      // rejection test and the text rotation.
      var angleInRadians = Math.Atan2(χ.Y - disc.Centre.Y, χ.X - disc.Centre.X);
      var angleInDegreesNow = r2d * angleInRadians;

      // Points more than 135° from the positive X axis lie on the left-hand back of the dial and
      // are skipped.
      if (angleInDegreesNow < -135) return false;
      if (angleInDegreesNow > 135) return false;

      const double d2r = Math.PI / 180;
      graphics.DrawAngledText(font, colour, label, TextAnchor.CentreRight, χ, (float)angleInDegreesNow);
      // A short radial tick runs from 5 to 8 units outward from the label anchor, along the same
      // direction as the text.
      var line = new LineF(
        new PointF(
          (float)(χ.X + (5 * Math.Cos(d2r * angleInDegreesNow))),
          (float)(χ.Y + (5 * Math.Sin(d2r * angleInDegreesNow)))),
        new PointF(
          (float)(χ.X + (8 * Math.Cos(d2r * angleInDegreesNow))),
          (float)(χ.Y + (8 * Math.Sin(d2r * angleInDegreesNow)))));
      graphics.DrawLine(colour, 1, line);

      return true;
    }
  }
}
