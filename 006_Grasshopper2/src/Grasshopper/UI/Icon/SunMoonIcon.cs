/*
 * Draws an icon that morphs between a moon and a sun as one state, registered under the empty
 * name, moves between 0 and 1. The disc radius, ray length, crater opacity, the bulge of the lit
 * curve and the fill blend all come from that state and from a unit of one twenty-fourth of the
 * inner square's width. Rays are drawn first, then the disc and its lit part, then the craters on
 * top.
 */
namespace Grasshopper.UI.Icon;

internal class SunMoonIcon : AbstractIcon
{
  public SunMoonIcon(Vector.Kel sun, Vector.Kel moon)
    : base(IconType.Code)
  {
    // A null sun colour falls back to the firm foreground colour, and a null moon colour falls
    // back to whatever the sun colour became.
    SunColour = sun ?? SpecialColour.ForegroundFirm;
    MoonColour = moon ?? SunColour;

    AddState(new IconState(String.Empty, 0, 1, 1));
  }

  public Vector.Kel SunColour { get; }
  public Vector.Kel MoonColour { get; }

  protected override void DrawInternal(IconContext context)
  {
    double state = FindState(String.Empty).Value;
    var square = context.Frame.ToInnerSquare();
    float unit = square.Width / 24.0f;

    // The disc radius shrinks from 7 units at state 0 to 5 units at state 1.
    float mod = 7 - 2 * (float)state;
    var disc = new CircleF(square.Center, mod * unit);

    DrawRays(context, state, disc, unit);
    DrawMainShape(context, state, disc, unit);
    DrawCraters(context, state, disc, unit);
  }

  private void DrawRays(IconContext context, double state, CircleF disc, float unit)
  {
    state = state.Map(-1, 1);
    const double min = 0.1;
    // After the remap, rays appear only once the value reaches 0.1. Their inner and outer radii
    // grow with it, from 7 to 9 scaled units.
    if (state < min)
      return;

    float start = (float)state * 7 * unit;
    float final = (float)state * 9 * unit;

    using var pen = new Pen(SunColour.Resolve(context), unit * 2);
    pen.LineCap = PenLineCap.Round;

    // Stepping by 45 degrees from 0 to 315 gives eight rays evenly spaced around the disc centre.
    for (int i = 0; i < 360; i += 45)
    {
      double a = i * (Math.PI / 180.0);
      var u = new PointF(disc.Centre.X + start * (float)Math.Cos(a),
                         disc.Centre.Y + start * (float)Math.Sin(a));
      var v = new PointF(disc.Centre.X + final * (float)Math.Cos(a),
                         disc.Centre.Y + final * (float)Math.Sin(a));

      context.Context.Graphics.DrawLine(pen, u, v);
    }
  }

  private void DrawCraters(IconContext context, double state, CircleF disc, float unit)
  {
    state = state.Map(1, -1);
    // Craters are drawn only when the remapped value is zero or more. Their black fill has an
    // opacity of a quarter of that value.
    if (state < 0)
      return;

    double alpha = state * 0.25;
    var colour = Colors.Black.WithA((float)alpha);

    float centreX = disc.Centre.X;
    float centreY = disc.Centre.Y;

    // Crater positions are offsets in units from the disc centre, all to its left, so they scale
    // with the icon.
    var crat0 = new EllipseF(new PointF(centreX - unit * 4, centreY - unit * 1.5f), unit * 0.75f, unit, 20);
    var crat1 = new EllipseF(new PointF(centreX - unit * 3.9f, centreY + unit * 3.9f), unit * 0.5f, unit, -45);
    var crat2 = new EllipseF(new PointF(centreX - unit * 6.25f, centreY - unit * 0), unit * 0.5f, unit, 0);
    var crat3 = new EllipseF(new PointF(centreX - unit * 4.4f, centreY - unit * 4.4f), unit * 0.5f, unit, 45);

    using var brush = new SolidBrush(colour);
    context.Context.Graphics.FillEllipse(brush, crat0);
    context.Context.Graphics.FillEllipse(brush, crat1);
    context.Context.Graphics.FillEllipse(brush, crat2);
    context.Context.Graphics.FillEllipse(brush, crat3);
  }

  private void DrawMainShape(IconContext context, double state, CircleF disc, float unit)
  {
    var sun = SunColour.Resolve(context);
    var moon = MoonColour.Resolve(context);
    var dark = moon.MoveTo(context.Background, 0.9f);

    // At state 1 or more the whole disc starts sun-coloured. Otherwise it starts as the moon
    // colour pushed 90 percent toward the background, and the lit region is painted over it.
    if (state >= 1)
      context.Context.Graphics.FillCircle(sun, disc);
    else
      context.Context.Graphics.FillCircle(dark, disc);

    var pu = disc.PointAt(270); // Up
    var pd = disc.PointAt(90); // Down

    float shift = (float)state.Map(-3.5 * unit, 7 * unit);

    // The lit region runs along the arc from bottom to top through the disc's 180 degree point. A
    // Bezier closes it back down, with its middle control points pushed sideways by shift, so the
    // shift sets how far the curve bulges.
    var arc = Vector.Arc.Make3Pt(pd, disc.PointAt(180), pu);
    var bow = Vector.Bow.Make(pu, pu.Move(shift, 0), pd.Move(shift, 0), pd);
    var que = new Vector.Que(arc, bow);

    // The fill blends from the moon colour toward the sun colour by the state, so colour and shape
    // change together.
    var fill = Vector.Fill.Make(moon.MoveTo(sun, (float)state));
    que.Draw(context, new Vector.VectorStyle(fill, null, Vector.FillEdgeOrder.FillFirst));
  }
}
