/*
 * Draws a rotary dial as a shadowed, filled disc with value labels and tick marks around it. The
 * constructor fixes how screen rotation maps to value. A linear dial turns one value step per
 * angle step; otherwise the circumference is split into 16-unit segments, and Factor is the ratio
 * of ValueStep to AngleStep. DrawLabels centres on the step value nearest the current angle and
 * walks outward in both directions. Each direction stops when DrawLabel reports that a label falls
 * outside the visible region.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;

namespace Grasshopper.Parameters.Special
{
  internal struct Dial
  {
    #region constructor
    public Dial(CircleF disc, Angle valueIncrement, bool linear) : this()
    {
      Disc = disc;
      ValueStep = valueIncrement;
      if (linear)
      {
        AngleStep = ValueStep;
        Factor = 1.0;
        return;
      }

      // Example: a circumference of 160 gives 10 segments, so AngleStep is 36°; a ValueStep of 9°
      // then makes Factor 0.25.
      float segments = disc.Circumference / 16f;
      AngleStep = Angle.FromDegrees(360f / segments);
      Factor = valueIncrement.Radians / AngleStep.Radians;
    }
    #endregion

    #region properties
    public CircleF Disc { get; }
    public double Factor { get; }
    public Angle AngleStep { get; }
    public Angle ValueStep { get; }
    #endregion

    #region disc
    #region private fields
    #endregion

    #region public properties
    #endregion

    #region public methods
    public void DrawDisc(Graphics graphics, Color edge, Color fill, Int32 layer)
    {
      // Seven rings of faint black, offset by i and drawn with pens 2*i wide, build a soft shadow
      // before the disc is filled.
      for (int i = 1; i < 8; ++i)
      {
        using (var pen = new Pen(new Color(0, 0, 0, 0.03f), 2 * i))
          graphics.DrawCircle(pen, Disc.Offset(i));
      }

      // Layers 1 to 3 move the fill toward the edge colour by 0.05, 0.1 or 0.2; any other layer
      // keeps the fill as given.
      switch (layer)
      {
        case 1:
          fill = fill.MoveTo(edge, 0.05f, true);
          break;
        case 2:
          fill = fill.MoveTo(edge, 0.1f, true);
          break;
        case 3:
          fill = fill.MoveTo(edge, 0.2f, true);
          break;
      }
      graphics.FillCircle(fill, Disc);
      graphics.DrawCircle(edge, 1, Disc);
    }
    #endregion
    #endregion

    #region labels
    #region private fields
    #endregion

    #region public properties
    #endregion

    #region public methods
    public void DrawLabels(Graphics graphics, RectangleF bounds, Angle angle, Font font, Color colour, ProtractorMode mode, Func<Angle, string> format)
    {
      var disc = Disc;

      // Reduces the angle according to the mode before formatting; with no formatter, the angle's
      // own ToString is used.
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

        return format != null ? format(α) : α.ToString();
      }

      bool Draw(Angle α, string υ) => 
        DrawLabel(graphics, bounds, disc, υ, font, colour, (float)α.Degrees);

      // Labels sit 8 units inside the disc's radius.
      disc.Radius -= 8;
      // β is the angle rounded to the nearest multiple of ValueStep, and θ is its screen offset;
      // e.g. an angle of 23° with a 10° step gives β 20° and θ -3°/Factor.
      var β = Angle.FromDegrees(ValueStep.Degrees * Math.Round(angle.Degrees / ValueStep.Degrees));
      var θ = (β - angle) / Factor;

      // ***
      Draw(θ, Text(β));

      // +++
      for (int i = 1; i < 16; ++i)
      {
        // Up to 15 labels are drawn in each direction, stepping AngleStep on screen and ValueStep
        // in value; the loop stops at the first label that DrawLabel rejects.
        var τ = θ + i * AngleStep;
        var γ = β + i * ValueStep;
        if (!Draw(τ, Text(γ))) break;
      }

      // ---
      for (int i = 1; i < 16; ++i)
      {
        var τ = θ - i * AngleStep;
        var γ = β - i * ValueStep;
        if (!Draw(τ, Text(γ))) break;
      }
    }

    private static bool DrawLabel(Graphics graphics, RectangleF bounds, CircleF disc, string label, Font font, Color colour, float angleInDegrees)
    {
      // Labels are skipped, and false is returned, when the pivot is more than 40 units above or
      // below the bounds or 50 units left of them, or when its direction from the centre lies
      // beyond ±135°.
      var pivot = disc.PointAt(-angleInDegrees);
      if (pivot.Y < bounds.Top - 40) return false;
      if (pivot.Y > bounds.Bottom + 40) return false;
      if (pivot.X < bounds.Left - 50) return false;
      var angle = 180 / Math.PI * Math.Atan2(
        pivot.Y - disc.Centre.Y, pivot.X - disc.Centre.X);
      if (angle < -135 || angle > 135) return false;

      graphics.DrawAngledText(font, colour, label, TextAnchor.CentreRight, pivot, (float)angle);

      // The tick runs from 5 to 8 units beyond the pivot, along the label's direction.
      var line = new LineF(
        new PointF((float)(pivot.X + 5 * Math.Cos(Math.PI / 180 * angle)),
          (float)(pivot.Y + 5 * Math.Sin(Math.PI / 180 * angle))),
        new PointF((float)(pivot.X + 8 * Math.Cos(Math.PI / 180 * angle)),
          (float)(pivot.Y + 8 * Math.Sin(Math.PI / 180 * angle))));
      graphics.DrawLine(colour, 1, line);
      return true;
    }
    #endregion
    #endregion
  }
}
