/*
 * Draws a sun or moon driven by one icon state keyed by the empty string. The disc radius goes
 * from 7 units at state 0 to 5 units at state 1. The rays are drawn behind the disc and the
 * craters on top of it. A shape made of an arc and a Bezier curve covers part of the disc. Its
 * colour blends from the moon colour towards the sun colour as the state rises.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon.Vector;
using Arc = Grasshopper2.UI.Icon.Vector.Arc;

namespace Grasshopper2.UI.Icon
{
  [SuppressMessage("Performance", "CA1812", Justification = "Used in the Skinning Class")]
  internal class SunMoonIcon : AbstractIcon
  {
    public SunMoonIcon(Kel sun, Kel moon)
      : base(IconType.Code)
    {
      // A null sun colour falls back to the firm foreground, and a null moon colour reuses the sun
      // colour.
      this.SunColour = sun ?? SpecialColour.ForegroundFirm;
      this.MoonColour = moon ?? this.SunColour;

      // This is the only state; DrawInternal reads it back with FindState(string.Empty).
      this.AddState(new IconState(string.Empty, 0d, 1d, 1d));
    }

    #region Properties
    public Kel SunColour { get; }
    public Kel MoonColour { get; }
    #endregion

    protected override void DrawInternal(IconContext context)
    {
      double state = this.FindState(string.Empty).Value;
      var oldFrame = context.Frame.ToInnerSquare();

      // Sizes use a 24 unit grid; e.g. a 48 pixel square gives a unit of 2 and a disc radius of 14
      // pixels at state 0.
      float screenUnit = oldFrame.Width / 24f;
      float r = 7 - 2 * (float) state;

      var main = new CircleF(oldFrame.Center, r * screenUnit);
      // The order sets the layering: rays first, so the disc covers their inner ends, then craters
      // over the disc.
      this.DrawRays(context, state, main, screenUnit);
      this.DrawMainShape(context, state, main, screenUnit);
      this.DrawCraters(context, state, main, screenUnit);
    }

    private void DrawRays(IconContext context, double state, CircleF disc, float unit)
    {
      state = state.Map(-1, 1);
      // The rays are skipped while the mapped state is below 0.1.
      if (state < 0.1) return;

      // The spokes run from 7 to 9 units times the mapped state, e.g. 7 to 9 pixels at a mapped
      // value of 1 with a unit of 1.
      float innerRadius = (float) state * 7 * unit;
      float outerRadius = (float) state * 9 * unit;

      using (var pen = new Pen(this.SunColour.Resolve(context), unit * 2f))
      {
        pen.LineCap = PenLineCap.Round;

        // Eight spokes, one every 45 degrees starting along the positive x axis.
        for (int angleDegree = 0; angleDegree < 360; angleDegree += 45)
        {
          double angleRadian = angleDegree * (Math.PI / 180);

          var innerPoint = new PointF(
            disc.Centre.X + innerRadius * (float) Math.Cos(angleRadian),
            disc.Centre.Y + innerRadius * (float) Math.Sin(angleRadian)
          );

          var outerPoint = new PointF(
            disc.Centre.X + outerRadius * (float) Math.Cos(angleRadian),
            disc.Centre.Y + outerRadius * (float) Math.Sin(angleRadian)
          );

          context.Context.Graphics.DrawLine(pen, innerPoint, outerPoint);
        }
      }
    }

    private void DrawCraters(IconContext context, double state, CircleF disc, float unit)
    {
      state = state.Map(1, -1);
      // The craters are skipped once the mapped state falls below zero.
      if (state < 0) return;

      // The crater opacity is a quarter of the mapped state, reaching 0.25 at a mapped value of 1.
      double fade = state * 0.25;
      var crater = Colors.Black.WithA((float) fade);

      float X = disc.Centre.X;
      float Y = disc.Centre.Y;

      // All four crater centres lie left of the disc centre, and each ellipse has its own
      // rotation.
      var e1 = new EllipseF(new PointF(X - (unit * 4.0f), Y - (unit * 1.5f)), unit * 0.75f, unit * 1.00f, 20);
      var e2 = new EllipseF(new PointF(X - (unit * 3.9f), Y + (unit * 3.9f)), unit * 0.50f, unit * 1.00f, -45);
      var e3 = new EllipseF(new PointF(X - (unit * 6.25f), Y - (unit * 0.0f)), unit * 0.50f, unit * 1.00f, 0);
      var e4 = new EllipseF(new PointF(X - (unit * 4.4f), Y - (unit * 4.4f)), unit * 0.50f, unit * 1.00f, 45);

      using (var brush = new SolidBrush(crater))
      {
        context.Context.Graphics.FillEllipse(brush, e1);
        context.Context.Graphics.FillEllipse(brush, e2);
        context.Context.Graphics.FillEllipse(brush, e3);
        context.Context.Graphics.FillEllipse(brush, e4);
      }
    }
    private void DrawMainShape(IconContext context, double state, CircleF disc, float unit)
    {
      var sun = this.SunColour.Resolve(context);
      var moon = this.MoonColour.Resolve(context);
      // The unlit disc uses the moon colour moved towards the background by a factor of 0.9.
      var fade = moon.MoveTo(context.Background, 0.9f);

      // Find the proper disc fill colour
      if (state >= 1) context.Context.Graphics.FillCircle(sun, disc);
      else context.Context.Graphics.FillCircle(fade, disc);

      // PointAt(270) and PointAt(90) are the top and bottom of the disc, and the left arc passes
      // through PointAt(180).
      var topPt = disc.PointAt(90 + 180);
      var botPt = disc.PointAt(90);

      // The offset is the horizontal shift applied to the Bezier control points, so it sets how
      // far the right side bulges.
      float offset = (float) state.Map(-3.5 * unit, 7 * unit);

      var leftArc = Arc.Make3Pt(botPt, disc.PointAt(90 + 90), topPt);
      var rgtBow = Bow.Make(topPt, topPt.Move(offset, 0), botPt.Move(offset, 0), botPt);
      var que = new Que(leftArc, rgtBow);
      // The shape's colour moves from the moon colour towards the sun colour by the raw state.
      var fill = Fill.Make(moon.MoveTo(sun, (float) state));
      que.Draw(context, new VectorStyle(fill, null, FillEdgeOrder.FillFirst));
    }
  }
}
