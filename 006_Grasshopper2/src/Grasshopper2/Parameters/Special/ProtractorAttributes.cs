/*
 * Draws an angle input as concentric discs centred on the middle of the left edge, clipped to the
 * control, and lets the user change the owner's angle by dragging, scrolling or typing.
 * HostingBoundsChanged decides which outer rings fit the width. On every draw, LayoutDiscs turns
 * those animated weights into four Dial radii and the Axis point, and a unit-specific Draw method
 * paints the rings from the outside in. The mouse handlers hit-test against the dials from the
 * latest layout. A press picks a ring and starts a TurnTracker, each drag converts the swept
 * rotation through that ring's factor, and release clears that state. Wheel rotation and the
 * inline text editor write Owner.Angle directly, record undo and expire the owner in the solution.
 */
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Canvas;
using Grasshopper2.Undo;
using Grasshopper2.UI.Flex;
using Grasshopper2.UI.Skinning;
using System;
using System.Collections.Generic;
using System.Linq;

using Eto.Drawing;
using Grasshopper2.Parsing;

namespace Grasshopper2.Parameters.Special
{
  public sealed class ProtractorAttributes : UserInputAttributes<ProtractorObject>
  {
    /// <summary>
    /// Ring grabbed by the current press: 1 to 4 for Dial1 to Dial4, or 0 when no ring is held, in
    /// which case drags return Release.
    /// </summary>
    private int _downIndex = 0;
    /// <summary>
    /// Created from the angle at press time on each accepted primary press and cleared on release;
    /// drag positions around Axis are recorded into it.
    /// </summary>
    private TurnTracker _tracker;
    /// <summary>
    /// Animated weights for the widths of rings two to four, starting with only ring two weighted.
    /// HostingBoundsChanged feeds them 0 or 1, and LayoutDiscs shares the spare width among them in
    /// proportion so rings grow and shrink over the animation.
    /// </summary>
    private Animated<float> _ux2 = Animators.Finished(1f, Duration.Normal, Motion.EaseOut);
    private Animated<float> _ux3 = Animators.Finished(0f, Duration.Normal, Motion.EaseOut);
    private Animated<float> _ux4 = Animators.Finished(0f, Duration.Normal, Motion.EaseOut);

    public ProtractorAttributes(ProtractorObject owner) : base(owner, verticalUnits: 3)
    { }

    /// <summary>
    /// The base is given three vertical units in the constructor, and the user may stretch the
    /// control up to eight.
    /// </summary>
    public override bool AllowVerticalResize { get { return true; } }
    public override int MaximumHeightUnits { get { return 8; } }

    /// <summary>
    /// Axis and the four dials are rebuilt by LayoutDiscs on each draw and read back by the mouse
    /// and rotation handlers.
    /// </summary>
    private PointF Axis { get; set; }
    private Dial Dial1 { get; set; }
    private Dial Dial2 { get; set; }
    private Dial Dial3 { get; set; }
    private Dial Dial4 { get; set; }
    /// <summary>
    /// The width beyond the fixed 100-unit first ring and a 5-unit margin decides how many outer
    /// rings get weight, and each extra ring needs 85 more. For a width of 250 the spare is 145,
    /// which lands in the third branch, so rings two and three get weight and ring four gets none.
    /// </summary>
    protected override void HostingBoundsChanged(RectangleF newBounds)
    {
      var width = (newBounds.Width - 100 - 5);

      if (width < 0)
      {
        _ux2 += 0;
        _ux3 += 0;
        _ux4 += 0;
      }
      else if (width < 85)
      {
        _ux2 += 1;
        _ux3 += 0;
        _ux4 += 0;
      }
      else if (width < 85 + 85)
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
    /// <summary>
    /// The spare width is split among the animated weights, and each share is capped at 100. With
    /// weights settled at 1, 1 and 0 and a spare of 145, rings two and three get 72.5 each, giving
    /// radii of 100, 172.5, 245 and 245. The fourth ring then equals the third and is skipped when
    /// drawing. A zero weight sum or no spare collapses every outer ring onto the first.
    /// </summary>
    private void LayoutDiscs(Grasshopper2.Eto.Drawing.Context context, RectangleF bounds)
    {
      var dx2 = context.Animate(_ux2);
      var dx3 = context.Animate(_ux3);
      var dx4 = context.Animate(_ux4);

      var total = dx2 + dx3 + dx4;
      var width = bounds.Width - 100 - 5;

      if (total <= 0 || width <= 0)
      {
        dx2 = 0;
        dx3 = 0;
        dx4 = 0;
      }
      else
      {
        dx2 = width * dx2 / total;
        dx3 = width * dx3 / total;
        dx4 = width * dx4 / total;

        dx2 = dx2.Clip(0, 100);
        dx3 = dx3.Clip(0, 100);
        dx4 = dx4.Clip(0, 100);
      }

      // All discs share this centre on the left edge, so only their right halves fall inside the
      // clip set while drawing.
      Axis = bounds.MiddleLeft;
      var radius = 100f;

      // Each unit sets the angle step of the four rings from coarse to fine, such as 15°, 1°, 0.1°
      // and 0.01° for degrees; only Dial1 is constructed with true.
      switch (Owner.Angle.Kind)
      {
        case AngleKind.Degree:
          radius = 100f;
          Dial1 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(15), true);
          radius += dx2;
          Dial2 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(1), false);
          radius += dx3;
          Dial3 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(0.1), false);
          radius += dx4;
          Dial4 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(0.01), false);
          break;
        case AngleKind.Seximal:
          radius = 100f;
          Dial1 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(15), true);
          radius += dx2;
          Dial2 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(1), false);
          radius += dx3;
          Dial3 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(1d / 60), false);
          radius += dx4;
          Dial4 = new Dial(new CircleF(Axis, radius), Angle.FromDegrees(1d / 3600d), false);
          break;
        case AngleKind.Radian:
          radius = 100f;
          Dial1 = new Dial(new CircleF(Axis, radius), Angle.FromRadians(Math.PI / 10), true);
          radius += dx2;
          Dial2 = new Dial(new CircleF(Axis, radius), Angle.FromRadians(Math.PI / 100), false);
          radius += dx3;
          Dial3 = new Dial(new CircleF(Axis, radius), Angle.FromRadians(Math.PI / 500), false);
          radius += dx4;
          Dial4 = new Dial(new CircleF(Axis, radius), Angle.FromRadians(Math.PI / 2000), false);
          break;
        case AngleKind.Turn:
          radius = 100f;
          Dial1 = new Dial(new CircleF(Axis, radius), Angle.FromTurns(0.1), true);
          radius += dx2;
          Dial2 = new Dial(new CircleF(Axis, radius), Angle.FromTurns(0.01), false);
          radius += dx3;
          Dial3 = new Dial(new CircleF(Axis, radius), Angle.FromTurns(0.001), false);
          radius += dx4;
          Dial4 = new Dial(new CircleF(Axis, radius), Angle.FromTurns(0.0001), false);
          break;
      }
    }

    protected override void DrawHostedControl(Grasshopper2.Eto.Drawing.Context context, Skin skin, RectangleF bounds)
    {
      // Layout runs first so that the Draw methods, and the hit tests of later mouse events, use
      // dials sized to these bounds and the current weights.
      LayoutDiscs(context, bounds);

      var fill = skin.Shades[ShadeKind.Normal].Apex;
      var edge = skin.Shades[(IDocumentObject)Owner].Edge;

      context.Graphics.FillMotif(bounds, MotifFlavour.Lines, MotifStrength.Medium, edge.WithA(0.1f));
      // The clip keeps the rings and the full-width reference lines inside the control until
      // ResetClip at the end.
      context.Graphics.SetClip(bounds);
      switch (Owner.Angle.Kind)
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

      // A faint line half a unit lower and a faint circle offset by one unit sit under the red
      // reference line and red axis dot drawn next, with a small fill dot on top.
      context.Graphics.DrawLine(new Color(0f, 0f, 0f, 0.1f), bounds.Left, bounds.MiddleY + 0.5f, bounds.Right, bounds.MiddleY + 0.5f);
      context.Graphics.FillCircle(new Color(0f, 0f, 0f, 0.1f), new CircleF(Axis.Move(1, 1), 4));
      using (var pen = new Pen(OpenColor.Red9, 0.5f))
        context.Graphics.DrawLine(pen, bounds.Left, bounds.MiddleY, bounds.Right, bounds.MiddleY);
      context.Graphics.FillCircle(OpenColor.Red9, new CircleF(Axis, 4));
      context.Graphics.FillCircle(fill, new CircleF(Axis, 2));
      context.Graphics.ResetClip();
    }
    /// <summary>
    /// Rings are painted from the outside in, so each smaller ring covers the middle of the larger
    /// one behind it. An outer ring is drawn only when its radius exceeds the ring inside it by
    /// more than 0.1, which hides rings whose weight has collapsed. Label precision grows outward:
    /// whole degrees on the inner two rings, then one and two decimals.
    /// </summary>
    private void DrawDecimalDegrees(Grasshopper2.Eto.Drawing.Context context, RectangleF bounds, Color fill, Color edge)
    {
      if (Dial4.Disc.Radius > Dial3.Disc.Radius + 0.1f)
      {
        Dial4.DrawDisc(context.Graphics, edge, fill, 3);
        Dial4.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => string.Format("{0:0.00}°", α.Degrees));
      }

      if (Dial3.Disc.Radius > Dial2.Disc.Radius + 0.1f)
      {
        Dial3.DrawDisc(context.Graphics, edge, fill, 2);
        Dial3.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => string.Format("{0:0.0}°", α.Degrees));
      }

      if (Dial2.Disc.Radius > Dial1.Disc.Radius + 0.1f)
      {
        Dial2.DrawDisc(context.Graphics, edge, fill, 1);
        Dial2.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => string.Format("{0:0}°", α.Degrees));
      }

      if (Dial1.Disc.Radius > 1)
      {
        Dial1.DrawDisc(context.Graphics, edge, fill, 0);
        Dial1.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => string.Format("{0:0}°", α.Degrees));
      }
    }
    /// <summary>
    /// Uses the same outside-in order and visibility test as the decimal version, but labels the
    /// two outer rings in arc-seconds and arc-minutes of the tick angle.
    /// </summary>
    private void DrawSeximalDegrees(Grasshopper2.Eto.Drawing.Context context, RectangleF bounds, Color fill, Color edge)
    {
      if (Dial4.Disc.Radius > Dial3.Disc.Radius + 0.1f)
      {
        Dial4.DrawDisc(context.Graphics, edge, fill, 3);
        Dial4.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => ArcSecondsLabel(α.Degrees));
      }

      if (Dial3.Disc.Radius > Dial2.Disc.Radius + 0.1f)
      {
        Dial3.DrawDisc(context.Graphics, edge, fill, 2);
        Dial3.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => ArcMinutesLabel(α.Degrees));
      }

      if (Dial2.Disc.Radius > Dial1.Disc.Radius + 0.1f)
      {
        Dial2.DrawDisc(context.Graphics, edge, fill, 1);
        Dial2.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => string.Format("{0:0}°", α.Degrees));
      }

      if (Dial1.Disc.Radius > 1)
      {
        Dial1.DrawDisc(context.Graphics, edge, fill, 1);
        Dial1.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => string.Format("{0:0}°", α.Degrees));
      }
    }
    /// <summary>
    /// Labels are multiples of π, with one decimal on Dial1 rising to four on Dial4.
    /// </summary>
    private void DrawDecimalRadians(Grasshopper2.Eto.Drawing.Context context, RectangleF bounds, Color fill, Color edge)
    {
      if (Dial4.Disc.Radius > Dial3.Disc.Radius + 0.1f)
      {
        Dial4.DrawDisc(context.Graphics, edge, fill, 3);
        Dial4.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => PiMultipleLabel(α.Radians, 4));
      }

      if (Dial3.Disc.Radius > Dial2.Disc.Radius + 0.1f)
      {
        Dial3.DrawDisc(context.Graphics, edge, fill, 2);
        Dial3.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => PiMultipleLabel(α.Radians, 3));
      }

      if (Dial2.Disc.Radius > Dial1.Disc.Radius + 0.1f)
      {
        Dial2.DrawDisc(context.Graphics, edge, fill, 1);
        Dial2.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => PiMultipleLabel(α.Radians, 2));
      }

      if (Dial1.Disc.Radius > 1)
      {
        Dial1.DrawDisc(context.Graphics, edge, fill, 0);
        Dial1.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => PiMultipleLabel(α.Radians, 1));
      }
    }
    /// <summary>
    /// The outer three rings label only the fractional part of the turn, as micro-, milli- and
    /// centi-turns, while Dial1 labels whole tenths through TenthTurnsLabel.
    /// </summary>
    private void DrawFractionalTurns(Grasshopper2.Eto.Drawing.Context context, RectangleF bounds, Color fill, Color edge)
    {
      if (Dial4.Disc.Radius > Dial3.Disc.Radius + 0.1f)
      {
        Dial4.DrawDisc(context.Graphics, edge, fill, 3);
        Dial4.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FractionalTurnLabel(α.Turns, 6, "{0:0} μt"));
      }

      if (Dial3.Disc.Radius > Dial2.Disc.Radius + 0.1f)
      {
        Dial3.DrawDisc(context.Graphics, edge, fill, 2);
        Dial3.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FractionalTurnLabel(α.Turns, 3, "{0:0} mt"));
      }

      if (Dial2.Disc.Radius > Dial1.Disc.Radius + 0.1f)
      {
        Dial2.DrawDisc(context.Graphics, edge, fill, 1);
        Dial2.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => FractionalTurnLabel(α.Turns, 2, "{0:0} ct"));
      }

      if (Dial1.Disc.Radius > 1)
      {
        Dial1.DrawDisc(context.Graphics, edge, fill, 0);
        Dial1.DrawLabels(context.Graphics, bounds, Owner.Angle, StandardFonts.Sans(), edge, Owner.Mode, α => TenthTurnsLabel(α.Turns));
      }
    }

    /// <summary>
    /// Whole minutes within the fractional part of the absolute angle: 12.5° gives 30′. Whole
    /// degrees are dropped because the inner rings show them.
    /// </summary>
    internal static string ArcMinutesLabel(double degrees)
      => ((int)System.Math.Round(60 * System.Math.Abs(degrees).FractionalPart())).ToString() + "′";
    /// <summary>
    /// Seconds within the current minute: 12.5125° has fraction 0.5125, times 3600 is 1845, and
    /// 1845 mod 60 gives 45″.
    /// </summary>
    internal static string ArcSecondsLabel(double degrees)
      => ((int)System.Math.Round(3600 * System.Math.Abs(degrees).FractionalPart()) % 60).ToString() + "″";
    /// <summary>
    /// Expresses the angle as a multiple of π with a fixed number of decimals, so π/2 with 2
    /// decimals gives 0.50π. Counts outside 0 to 4 use up to eight decimals with at least one.
    /// </summary>
    internal static string PiMultipleLabel(double rad, int decimals)
    {
      rad /= System.Math.PI;
      switch (decimals)
      {
        case 0:
          return string.Format("{0:0}π", rad);
        case 1:
          return string.Format("{0:0.0}π", rad);
        case 2:
          return string.Format("{0:0.00}π", rad);
        case 3:
          return string.Format("{0:0.000}π", rad);
        case 4:
          return string.Format("{0:0.0000}π", rad);
        default:
          return string.Format("{0:0.0#######}π", rad);
      }
    }
    /// <summary>
    /// Only values whose tenth is within 0.05 of a whole number get a label, and all others return
    /// an empty string. For example, 3 passes, since 10 × 3 = 30, and formats as FractionalTurnLabel(0.3, 1, …) =
    /// "+3.0 t". A value of 0.25 gives 2.5 and is skipped.
    /// </summary>
    internal static string TenthTurnsLabel(double turns)
    {
      if (System.Math.Abs(10 * turns - System.Math.Round(10 * turns)) > 0.05)
        return string.Empty;

      return FractionalTurnLabel(0.1 * turns, 1, "{0:0.0} t");
    }
    /// <summary>
    /// The sign comes from the input, then only the fractional part of the magnitude is scaled by
    /// ten to the given power and formatted. For -1.2346 turns, power 3 and mask {0:0} mt, the
    /// fraction 0.2346 becomes 234.6, shown as -235 mt. Zero gets a plus sign.
    /// </summary>
    internal static string FractionalTurnLabel(double turns, int power, string mask)
    {
      var sign = turns >= 0 ? "+" : "-";
      turns = System.Math.Abs(turns);
      turns = turns.FractionalPart();

      var f = System.Math.Pow(10, power);
      var mk = turns * f;

      return sign + string.Format(mask, mk);
    }

    /// <summary>
    /// Only a primary press inside the hosting bounds can start a drag; a press outside every ring
    /// is ignored with the index left at zero.
    /// </summary>
    protected override Response HostMouseDown(ResponseMouseArgs e)
    {
      if (e.Buttons == global::Eto.Forms.MouseButtons.Primary && HostingBounds.Contains(e.ContentLocation))
      {
        _tracker = new TurnTracker(Owner.Angle);

        // Every disc is centred on Axis and none is smaller than the one before, so a point in
        // Dial1 lies in all of them. Testing from the smallest outward therefore picks the
        // innermost ring under the cursor.
        if (Dial1.Disc.Contains(e.ContentLocation))
          _downIndex = 1;
        else if (Dial2.Disc.Contains(e.ContentLocation))
          _downIndex = 2;
        else if (Dial3.Disc.Contains(e.ContentLocation))
          _downIndex = 3;
        else if (Dial4.Disc.Contains(e.ContentLocation))
          _downIndex = 4;
        else
        {
          _downIndex = 0;
          return Response.Ignored;
        }

        return Response.Capture;
      }

      return Response.Ignored;
    }
    /// <summary>
    /// The factor and snap step depend on both the unit and the grabbed ring. Degrees and radians
    /// share the default branch, and turn steps run from 0.01 down to 0.0001 turns.
    /// </summary>
    protected override Response HostMouseDrag(ResponseMouseArgs e)
    {
      switch (Owner.Angle.Kind)
      {
        case AngleKind.Turn:
          switch (_downIndex)
          {
            case 1:
              Track(Dial1.Factor, 0.01);
              return Response.Handled;
            case 2:
              Track(Dial2.Factor, 0.002);
              return Response.Handled;
            case 3:
              Track(Dial3.Factor, 0.0005);
              return Response.Handled;
            case 4:
              Track(Dial4.Factor, 0.0001);
              return Response.Handled;
          }
          break;
        case AngleKind.Seximal:
          switch (_downIndex)
          {
            case 1:
              Track(Dial1.Factor, 5);
              return Response.Handled;
            case 2:
              Track(Dial2.Factor, 0.25);
              return Response.Handled;
            case 3:
              Track(Dial3.Factor, 0.0083333333333333333333333333333333);
              return Response.Handled;
            case 4:
              Track(Dial4.Factor, 0.00027777777777777777777777777777778);
              return Response.Handled;
          }
          break;
        default:
          switch (_downIndex)
          {
            case 1:
              Track(Dial1.Factor, 5);
              return Response.Handled;
            case 2:
              Track(Dial2.Factor, 0.25);
              return Response.Handled;
            case 3:
              Track(Dial3.Factor, 0.025);
              return Response.Handled;
            case 4:
              Track(Dial4.Factor, 0.005);
              return Response.Handled;
          }
          break;
      }

      // Reached when no ring was grabbed or the index is outside one to four, and lets the capture
      // go.
      return Response.Release;

      // Factor scales the swept rotation for the grabbed dial. Accuracy is the snap step used only
      // while Control alone is held, because the modifier test is an exact equality. Seximal steps
      // are 1/120° (30″) and 1/3600° (1″).
      // Radians share the degree steps, converted to radians.
      void Track(double factor, double accuracy)
      {
        // Each new angle is measured from the angle at press time plus the accumulated sweep, so
        // rotations are not compounded across drag events.
        _tracker.Record(e.ContentLocation, Axis);
        var angle = _tracker.Initial + factor * _tracker.Cumulative;
        if (e.Modifiers == global::Eto.Forms.Keys.Control)
        {
          switch (angle.Kind)
          {
            case AngleKind.Degree:
              angle = Angle.FromDegrees(Maths.Multiple(angle.Degrees, accuracy));
              break;
            case AngleKind.Seximal:
              angle = Angle.FromSeximal(Maths.Multiple(angle.Degrees, accuracy));
              break;
            case AngleKind.Radian:
              angle = Angle.FromRadians(Maths.Multiple(angle.Radians, accuracy * Math.PI / 180));
              break;
            case AngleKind.Turn:
              angle = Angle.FromTurns(Maths.Multiple(angle.Turns, accuracy));
              break;
            default:
              throw new System.NotImplementedException($"The protractor doesn't support angles expressed in {angle.Kind}.");
          }
        }

        // Each drag step writes the angle and schedules a delayed expiry of the owner; this path
        // adds no undo record.
        Owner.Angle = angle;
        Owner.Document?.Solution.DelayedExpire(Owner);
      }
    }
    /// <summary>
    /// Release ends any drag by clearing the grabbed ring and the tracker before the base class
    /// handles the event.
    /// </summary>
    protected override Response HostMouseUp(ResponseMouseArgs e)
    {
      _downIndex = 0;
      _tracker = null;
      return base.HostMouseUp(e);
    }
    protected override Response HostRotation(ResponseRotationArgs e)
    {
      // Only process meaningful rotation values
      if (Math.Abs(e.Rotation) < 0.0001f)
        return Response.Ignored;

      // Wheel rotation is read as degrees and scaled by the ring under the cursor, so a rotation
      // of 3 over Dial3 adds 0.03°. Outside every ring the factor stays 1, the same as on Dial1.
      // Rings are tested from the smallest outward, as in HostMouseDown.
      var increment = Angle.FromDegrees(e.Rotation);
      var factor = 1d;
      if (Dial1.Disc.Contains(e.ContentLocation))
        factor = 1;
      else if (Dial2.Disc.Contains(e.ContentLocation))
        factor = 1 / 10d;
      else if (Dial3.Disc.Contains(e.ContentLocation))
        factor = 1 / 100d;
      else if (Dial4.Disc.Contains(e.ContentLocation))
        factor = 1 / 1000d;

      // An undo record is added for every accepted rotation event, before the angle changes.
      Owner.AddUndoRecord(new VerbNoun("Rotate", "Protractor"), new ProtractorObject.ProtractorAngleUndoAction(Owner));
      Owner.Angle += factor * increment;
      Owner.Document?.Solution.DelayedExpire(Owner);
      // Invalidating redraws the control with the new angle.
      e.Invalidate();

      return Response.Handled;
    }

    /// <summary>
    /// Opens the canvas inline editor over Stack[3], prefilled with the current angle. Text is
    /// called to parse entries, and Revert to restore the angle captured here.
    /// </summary>
    protected override Response HostMouseDoubleClick(ResponseMouseArgs e)
    {
      var ed = Editor.Instance;
      var canvas = ed?.Canvas;
      if (canvas is null)
        return Response.Ignored;

      // The original angle and the undo action are created before any edit is applied, so Revert
      // and the single undo record both belong to the moment the editor opened.
      var originalAngle = Owner.Angle;
      var undoSnapshot = new ProtractorObject.ProtractorAngleUndoAction(Owner);
      var undoRecorded = false;

      var preview = FormatAngle(originalAngle);
      canvas.ShowInlineEditor(Stack[3], preview, Text, Revert);

      return Response.Handled;

      IResult Text(string text)
      {
        var result = Interpret.Angle(Fragments.Create(text, Fragmentation.Default));
        if (!result.Success)
        {
          // Did they forget to put a unit on it? Give a nudge.
          switch (Owner.Angle.Kind)
          {
            case AngleKind.Degree:
            case AngleKind.Seximal:
              // The retry appends the unit for the current kind, degrees for seximal too. The
              // retried text then ends with that unit, so a second failure returns the failed
              // result and the recursion stops after one step.
              if (!text.EndsWith("°"))
                return Text(text + "°");
              break;
            case AngleKind.Radian:
              if (!text.EndsWith("rad"))
                return Text(text + "rad");
              break;
            case AngleKind.Turn:
              if (!text.EndsWith("turns"))
                return Text(text + "turns");
              break;
          }

          return result;
        }

        var value = result.Value;
        // The angle is written only on a precise change, and the undo record is added on the first
        // such change alone, so repeated calls while the editor is open leave one entry.
        if (!Owner.Angle.Equals(value, precise: true))
        {
          Owner.Angle = value;
          if (!undoRecorded)
          {
            Owner.AddUndoRecord(new VerbNoun("Edit", "Protractor"), undoSnapshot);
            undoRecorded = true;
          }
        }

        return result;
      }
      void Revert()
      {
        // Restores the angle captured when the editor opened, but only if an edit changed it.
        if (!Owner.Angle.Equals(originalAngle, precise: true))
          Owner.Angle = originalAngle;
      }     
    }

    /// <summary>
    /// Builds the editor's starting text with up to six decimals; seximal and spread angles fall
    /// through to plain decimal degrees.
    /// </summary>
    internal static string FormatAngle(Angle angle)
    {
      switch (angle.Kind) {
        case AngleKind.Radian:
          return string.Format("{0:0.######} rad", angle.Radians);
        case AngleKind.Turn:
          return string.Format("{0:0.######} t", angle.Turns);
        case AngleKind.Degree:
        case AngleKind.Spread:
        default:
          return string.Format("{0:0.######}°", angle.Degrees);
      }
    }
  }
}
