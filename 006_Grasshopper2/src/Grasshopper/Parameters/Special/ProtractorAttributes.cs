/*
 * Lets the user set the owner's angle by dragging on up to four concentric dials centred on the
 * middle-left point of the hosted area, each finer than the last. A captured press picks a dial
 * and seeds a TurnTracker with the current angle. Each move then turns the cumulative rotation,
 * scaled by that dial's Factor, into a new angle. With Control held the angle snaps to a per-dial
 * step. The angle is written back to the owner and a delayed expire is scheduled. Axis and
 * Dial1–Dial4 are assigned only in LayoutDiscs, which DrawHostedControl calls, so hit-testing and
 * tracking use the layout from the most recent draw. HostingBoundsChanged retargets three animated
 * ring widths, and static helpers format the ring labels for each angle kind.
 */
using System;
using System.Runtime.CompilerServices;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Special
{
  public sealed class ProtractorAttributes : UserInputAttributes<ProtractorObject>
  {
    /// <summary>
    /// Dial (1–4) that captured the current press; 0 means none, which makes HostMouseMove answer
    /// Release.
    /// </summary>
    int _downIndex;
    /// <summary>
    /// Created on every primary press inside the hosting bounds, seeded with the angle at that
    /// moment, and cleared on mouse up.
    /// </summary>
    TurnTracker _tracker;
    /// <summary>
    /// Relative widths of the rings added by dials 2, 3 and 4, starting settled at 1, 0 and 0.
    /// HostingBoundsChanged updates them and LayoutDiscs reads their animated values.
    /// </summary>
    Animated<float> _ux2 = Animators.Finished(1f, Duration.Normal, Motion.EaseOut);
    Animated<float> _ux3 = Animators.Finished(0f, Duration.Normal, Motion.EaseOut);
    Animated<float> _ux4 = Animators.Finished(0f, Duration.Normal, Motion.EaseOut);
    public ProtractorAttributes(ProtractorObject owner) : base(owner, 3)
    { }
    protected override Response HostMouseDown(MouseEventArgs e)
    {
      if (e.Buttons == MouseButtons.Primary && HostingBounds.Contains(e.Location))
      {
        _tracker = new TurnTracker(Owner.Angle);
        // Dials are tested in order 1 to 4 and the first match wins; Dial1 has the smallest radius
        // in LayoutDiscs.
        if (Dial1.Disc.Contains(e.Location)) _downIndex = 1;
        else if (Dial2.Disc.Contains(e.Location)) _downIndex = 2;
        else if (Dial3.Disc.Contains(e.Location)) _downIndex = 3;
        else if (Dial4.Disc.Contains(e.Location)) _downIndex = 4;
        else 
        {
          _downIndex = 0;
          // A press inside the bounds but on no dial is not captured, and the 0 index makes any
          // later move release.
          return Response.Ignored;
        }
        return Response.Capture;
      }
      return Response.Ignored;
    }
    protected override Response HostMouseMove(MouseEventArgs e)
    {
      // Records the cursor relative to Axis, then adds factor times the cumulative rotation to the
      // angle stored at press time, so the result never drifts from repeated small updates.
      void Track(double factor, double accuracy)
      {
        _tracker.Record(e.Location, Axis);
        Angle α = _tracker.Initial + factor * _tracker.Cumulative;
        // Requires exactly Control, so Control combined with another modifier does not snap.
        if (e.Modifiers == Keys.Control)
        {
          α = α.Kind switch
          {
            AngleKind.Degree => Angle.FromDegrees(Maths.Multiple(α.Degrees, accuracy)),
            AngleKind.Seximal => Angle.FromSeximal(Maths.Multiple(α.Degrees, accuracy)),
            AngleKind.Radian => Angle.FromRadians(Maths.Multiple(α.Radians, accuracy)),
            AngleKind.Turn => Angle.FromTurns(Maths.Multiple(α.Turns, accuracy)),
            _ => α,
          };
        }
        Owner.Angle = α;
        // Without a document only the angle changes; no solution expire is scheduled.
        Owner.Document?.Solution.DelayedExpire(Owner);
      }
      // One snap step per dial, indexed by dial number minus one, chosen by the current angle
      // kind. Degree uses 5°, 0.25°, 0.025° and 0.005°, and Radian uses those same degree steps
      // converted to radians. Seximal uses 5°, 0.25°, half an arc-minute and one arc-second.
      var accuracy = Owner.Angle.Kind == AngleKind.Turn ?
        new[] {0.01, 0.002, 0.0005, 0.0001} :
        Owner.Angle.Kind == AngleKind.Seximal ?
          new[] {5.0, 0.25, 0.5/60, 1.0/3600} :
        Owner.Angle.Kind == AngleKind.Radian ?
          new[] {5.0 * System.Math.PI / 180, 0.25 * System.Math.PI / 180, 5.0/200 * System.Math.PI / 180, 5.0/1000 * System.Math.PI / 180} :
          new[] {5.0, 0.25, 5.0/200, 5.0/1000};
      switch (_downIndex)
      {
        case 1:
          Track(Dial1.Factor, accuracy[0]);
          return Response.Handled;
        case 2:
          Track(Dial2.Factor, accuracy[1]);
          return Response.Handled;
        case 3:
          Track(Dial3.Factor, accuracy[2]);
          return Response.Handled;
        case 4:
          Track(Dial4.Factor, accuracy[3]);
          return Response.Handled;
        default:
          // No dial captured, so the mouse is released.
          return Response.Release;
      }
    }
    protected override Response HostMouseUp(MouseEventArgs e)
    {
      // Clearing both means moves after release fall to the default case until a new press.
      _downIndex = 0;
      _tracker = null;
      return base.HostMouseUp(e);
    }
    public override bool AllowVerticalResize => true;
    public override int MaximumHeightUnits => 8;
    /// <summary>
    /// Pivot for both the dials and the tracker; LayoutDiscs sets it to the middle-left of the
    /// drawing bounds.
    /// </summary>
    PointF Axis { get; set; }
    
    /// <summary>
    /// Concentric dials rebuilt on every draw; radii never decrease from Dial1 to Dial4.
    /// </summary>
    Dial Dial1 { get; set; }
    Dial Dial2 { get; set; }
    Dial Dial3 { get; set; }
    Dial Dial4 { get; set; }
    protected override void HostingBoundsChanged(RectangleF newBounds)
    {
      // 105 is Dial1's fixed radius of 100 plus 5, the same margin LayoutDiscs subtracts. Below 0
      // all three rings get weight 0, under 85 only ring 2, and under 170 rings 2 and 3. For
      // example, a width of 250 gives 145 and shows rings 2 and 3.
      var refwidth = newBounds.Width - 105f;
      if (refwidth < 0)
      {
        _ux2 += 0;
        _ux3 += 0;
        _ux4 += 0;
      }
      else if (refwidth < 85f)
      {
        _ux2 += 1;
        _ux3 += 0;
        _ux4 += 0;
      }
      else if (refwidth < 170f)
      {
        _ux2 += 1;
        _ux3 += 1;
        _ux4 += 0;
      }
      else
      {
        _ux2 += 1;
        _ux3 += 1;
        _ux4 += 1;
      }
    }
    void LayoutDiscs(Context context, RectangleF bounds)
    {
      // The spare width is shared in proportion to the animated weights, each ring clipped to
      // 0–100. Example: width 300 with weights 1,1,0 gives refwidth 195, so ux2 = ux3 = 97.5 and
      // ux4 = 0. Width 500 with weights 1,1,1 gives 395/3 ≈ 131.7 each, clipped to 100.
      var ux2 = context.Animate(_ux2);
      var ux3 = context.Animate(_ux3);
      var ux4 = context.Animate(_ux4);
      var sum = ux2 + ux3 + ux4;
      var refwidth = bounds.Width - 100f - 5f;
      // No weight or no room collapses dials 2–4 onto Dial1's radius, so the draw methods skip
      // them.
      if (sum <= 0 || refwidth <= 0)
      {
        ux2 = 0;
        ux3 = 0;
        ux4 = 0;
      }
      else
      {
        ux2 = (refwidth * ux2 / sum).Clip(0f, 100f);
        ux3 = (refwidth * ux3 / sum).Clip(0f, 100f);
        ux4 = (refwidth * ux4 / sum).Clip(0f, 100f);
      }
      Axis = bounds.MiddleLeft;
      switch (Owner.Angle.Kind)
      {
        // Unknown kinds return before assigning any dial, leaving the previous dials in place.
        default:
          return;
        case AngleKind.Degree:
        {
          // Each dial's radius is the previous one plus its ring width, so a zero-width ring
          // places a dial exactly on the one inside it.
          var radius = 100f;
          Dial1 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(15), true);
          radius += ux2;
          Dial2 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(1), false);
          radius += ux3;
          Dial3 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(0.1), false);
          radius += ux4;
          Dial4 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(0.01), false);
          break;
        }
        case AngleKind.Seximal:
        {
          var radius = 100f;
          Dial1 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(15), true);
          radius += ux2;
          Dial2 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(1), false);
          radius += ux3;
          // Dial3 gets one arc-minute (1/60°) and Dial4 one arc-second (1/3600°).
          Dial3 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(1.0/60), false);
          radius += ux4;
          Dial4 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(1.0/3600), false);
          break;
        }
        case AngleKind.Radian:
        {
          var radius = 100f;
          Dial1 = new Dial(new CircleF(Axis, radius), Angle.FromRadians(1.0/10 * System.Math.PI), true);
          radius += ux2;
          Dial2 = new Dial(new CircleF(Axis, radius), Angle.FromRadians(1.0/100 * System.Math.PI), false);
          radius += ux3;
          Dial3 = new Dial(new CircleF(Axis, radius), Angle.FromRadians(1.0/500 * System.Math.PI), false);
          radius += ux4;
          Dial4 = new Dial(new CircleF(Axis, radius), Angle.FromRadians(1.0/2000 * System.Math.PI), false);
          break;
        }
        case AngleKind.Turn:
        {
          var radius = 100f;
          // Dial1 and Dial2 both get 1/100 turn here.
          Dial1 = new Dial(new CircleF(Axis, radius), Angle.FromTurns(1.0/100), true);
          radius += ux2;
          Dial2 = new Dial(new CircleF(Axis, radius), Angle.FromTurns(1.0/100), false);
          radius += ux3;
          Dial3 = new Dial(new CircleF(Axis, radius), Angle.FromTurns(1.0/1000), false);
          radius += ux4;
          Dial4 = new Dial(new CircleF(Axis, radius), Angle.FromTurns(1.0/10000), false);
          break;
        }
      }
    }
    protected override void DrawHostedControl(Context context, Skin skin, RectangleF bounds)
    {
      // Layout must run first because the draw methods below and the next mouse events read the
      // dials it builds.
      LayoutDiscs(context, bounds);
      var fill = skin.Shades[ShadeKind.Normal].Apex;
      var edge = skin.Shades[Owner].Edge;
      context.Graphics.FillMotif(bounds, MotifFlavour.Lines, MotifStrength.Medium, edge.WithA(0.1f));
      // With Axis on the left edge, the clip leaves only the right half of each disc visible.
      context.Graphics.SetClip(bounds);
      var α = Owner.Angle;
      switch (α.Kind)
      {
        case AngleKind.Radian:
          DrawDecimalRadians(context, bounds, fill, edge);
          break;
        case AngleKind.Degree:
          DrawDecimalDegrees(context, bounds, fill, edge);
          break;
        case AngleKind.Seximal:
          DrawSeximalDegrees(context, bounds, fill, edge);
          break;
        case AngleKind.Turn:
          DrawFractionalTurns(context, bounds, fill, edge);
          break;
      }
      // A faint line offset by half a pixel and a faint offset dot act as a shadow under the red
      // reference line and the axis marker drawn next.
      context.Graphics.DrawLine(new Color(0, 0, 0, 0.1f), bounds.Left, bounds.MiddleY + 0.5f, bounds.Right, bounds.MiddleY + 0.5f);
      context.Graphics.FillCircle(new Color(0, 0, 0, 0.1f), new CircleF(Axis.Move(1, 1), 4));
      using (var pen = new Pen(OpenColor.Red9, 0.5f))
        context.Graphics.DrawLine(pen, bounds.Left, bounds.MiddleY, bounds.Right, bounds.MiddleY);
      context.Graphics.FillCircle(OpenColor.Red9, new CircleF(Axis, 4));
      context.Graphics.FillCircle(fill, new CircleF(Axis, 2));
      context.Graphics.ResetClip();
    }

    void DrawDecimalDegrees(Context context, RectangleF bounds, Color fill, Color edge)
    {
      // Dials are painted outermost first so inner discs land on top. A dial is drawn only when
      // its radius exceeds the next inner one by more than 0.1, that is, when its ring has visible
      // width.
      if (Dial4.Disc.Radius > Dial3.Disc.Radius + 0.1f)
      {
        Dial4.DrawDisc(context.Graphics, edge, fill, 3);
        Dial4.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => $"{α.Degrees:0.00}°");
      }
      if (Dial3.Disc.Radius > Dial2.Disc.Radius + 0.1f)
      {
        Dial3.DrawDisc(context.Graphics, edge, fill, 2);
        Dial3.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => $"{α.Degrees:0.0}°");
      }
      if (Dial2.Disc.Radius > Dial1.Disc.Radius + 0.1f)
      {
        Dial2.DrawDisc(context.Graphics, edge, fill, 1);
        Dial2.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => $"{α.Degrees:0}°");
      }
      if (Dial1.Disc.Radius > 1)
      {
        Dial1.DrawDisc(context.Graphics, edge, fill, 0);
        Dial1.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => $"{α.Degrees:0}°");
      }
    }
    /// <summary>
    /// Fractional degrees times 60, rounded; for example, 12.5° gives 30′. Arc-seconds take the
    /// fraction times 3600, rounded, modulo 60; for example, 10.2525° gives 909, which becomes 9″.
    /// </summary>
    static internal string FormatArcMinutes(double degrees) => ((int)System.Math.Round(60 * System.Math.Abs(degrees).FractionalPart())).ToString() + '′';
    static internal string FormatArcSeconds(double degrees) => ((int)System.Math.Round(3600 * System.Math.Abs(degrees).FractionalPart()) % 60).ToString() + "″";
    void DrawSeximalDegrees(Context context, RectangleF bounds, Color fill, Color edge)
    {
      if (Dial4.Disc.Radius > Dial3.Disc.Radius + 0.1f)
      {
        Dial4.DrawDisc(context.Graphics, edge, fill, 3);
        Dial4.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatArcSeconds(α.Degrees));
      }
      if (Dial3.Disc.Radius > Dial2.Disc.Radius + 0.1f)
      {
        Dial3.DrawDisc(context.Graphics, edge, fill, 2);
        Dial3.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatArcMinutes(α.Degrees));
      }
      if (Dial2.Disc.Radius > Dial1.Disc.Radius + 0.1f)
      {
        Dial2.DrawDisc(context.Graphics, edge, fill, 1);
        Dial2.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => $"{α.Degrees:0}°");
      }
      if (Dial1.Disc.Radius > 1)
      {
        Dial1.DrawDisc(context.Graphics, edge, fill, 1);
        Dial1.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => $"{α.Degrees:0}°");
      }
    }
    /// <summary>
    /// Shows radians as a multiple of π with the given number of decimals; for example, π/2 with 2
    /// decimals gives "0.50π". Five or more decimals shows one to eight.
    /// </summary>
    internal static string FormatPiRadians(double rad, int decimals) =>
      decimals switch
      {
        0 => $"{rad / System.Math.PI:0}π",
        1 => $"{rad / System.Math.PI:0.0}π",
        2 => $"{rad / System.Math.PI:0.00}π",
        3 => $"{rad / System.Math.PI:0.000}π",
        4 => $"{rad / System.Math.PI:0.0000}π",
        _ => $"{rad / System.Math.PI:0.0#######}π",
     };
    void DrawDecimalRadians(Context context, RectangleF bounds, Color fill, Color edge)
    {
      if (Dial4.Disc.Radius > Dial3.Disc.Radius + 0.1f)
      {
        Dial4.DrawDisc(context.Graphics, edge, fill, 3);
        Dial4.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatPiRadians(α.Radians, 4));
      }
      if (Dial3.Disc.Radius > Dial2.Disc.Radius + 0.1f)
      {
        Dial3.DrawDisc(context.Graphics, edge, fill, 2);
        Dial3.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatPiRadians(α.Radians, 3));
      }
      if (Dial2.Disc.Radius > Dial1.Disc.Radius + 0.1f)
      {
        Dial2.DrawDisc(context.Graphics, edge, fill, 1);
        Dial2.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatPiRadians(α.Radians, 2));
      }
      if (Dial1.Disc.Radius > 1)
      {
        Dial1.DrawDisc(context.Graphics, edge, fill, 0);
        Dial1.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatPiRadians(α.Radians, 1));
      }
    }
    /// <summary>
    /// Labels only ticks within 0.05 of a tenth of a turn; others get an empty string. A kept tick
    /// is divided by 10 so that FormatTurnFraction's fractional step keeps the units digit. For
    /// example, 1.3 turns becomes 0.13, then 1.3, giving "+1.3 t".
    /// </summary>
    internal static string FormatTurns(double turns)
    {
      if (System.Math.Abs(10 * turns - System.Math.Round(10 * turns)) > 0.05)
        return string.Empty;
      return FormatTurnFraction(0.1 * turns, 1, "{0:0.0} t");
    }
    /// <summary>
    /// The sign comes from the input, so zero shows "+". Only the fractional part of the magnitude
    /// is scaled by 10^power. For example, −0.1234 turns with power 3 and "{0:0} mt" gives 123.4,
    /// shown as "-123 mt".
    /// </summary>
    internal static string FormatTurnFraction(double turns, int power, string mask)
    {
      var sign = turns >= 0 ? "+" : "-";
      turns = System.Math.Abs(turns);
      turns = turns.FractionalPart();
      var ticks = System.Math.Pow(10, power);
      var value = turns * ticks;
      return sign + string.Format(mask, value);
    }

    void DrawFractionalTurns(Context context, RectangleF bounds, Color fill, Color edge)
    {
      if (Dial4.Disc.Radius > Dial3.Disc.Radius + 0.1f)
      {
        Dial4.DrawDisc(context.Graphics, edge, fill, 3);
        Dial4.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatTurnFraction(α.Turns, 6, "{0:0} μt"));
      }
      if (Dial3.Disc.Radius > Dial2.Disc.Radius + 0.1f)
      {
        Dial3.DrawDisc(context.Graphics, edge, fill, 2);
        Dial3.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatTurnFraction(α.Turns, 3, "{0:0} mt"));
      }
      if (Dial2.Disc.Radius > Dial1.Disc.Radius + 0.1f)
      {
        Dial2.DrawDisc(context.Graphics, edge, fill, 1);
        Dial2.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatTurnFraction(α.Turns, 2, "{0:0} ct"));
      }
      if (Dial1.Disc.Radius > 1)
      {
        Dial1.DrawDisc(context.Graphics, edge, fill, 0);
        Dial1.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FormatTurns(α.Turns));
      }
    }
  }
}
