/*
 * Draws a short burst of rays that spread out from a point, fade and twist over one run of an
 * animation. Each Draw call advances the animation on the associated control. It maps the point
 * into control space when the sparkle belongs to content, then hands the current progress to
 * DrawBlast. DrawBlast turns the radius setting into a ray count and a length, then reads three
 * fixed splines at that progress for ray start, ray end and opacity.
 */
using System;

using Eto.Drawing;

using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Grasshopper2.Extensions;

using MathNet.Numerics.Interpolation;

namespace Grasshopper2.UI.Sparkles
{
  public sealed class BlastSparkle : ISparkle
  {
    /// <summary>
    /// Opacity over progress: full until 0.4, then falling to zero at 1.
    /// </summary>
    private static readonly IInterpolation _alpha = CubicSpline.InterpolateNatural(
      new double[] { 0.0, 0.4, 0.8, 1.0 },
      new double[] { 1.0, 1.0, 0.65, 0.0 }
    );
    /// <summary>
    /// Fraction of extent where each ray starts; it trails the outer curve, so rays first grow and
    /// then collapse outward as the start catches up.
    /// </summary>
    private static readonly IInterpolation _inner = CubicSpline.InterpolateNatural(
      new double[] { 0.0, 0.2, 0.6, 1.0 },
      new double[] { 0.0, 0.1, 0.8, 1.0 }
    );
    /// <summary>
    /// Fraction of extent where each ray ends; it rises sooner than the inner curve, and both reach
    /// 1 at progress 1.
    /// </summary>
    private static readonly IInterpolation _outer = CubicSpline.InterpolateNatural(
      new double[] { 0.0, 0.15, 0.5, 1.0 },
      new double[] { 0.0, 0.4, 0.9, 1.0 }
    );

    private readonly Animated<double> _animation;

    public BlastSparkle(BlastRadius radius, PointF location, Color colour) : this(radius, location, colour, true)
    { }

    public BlastSparkle(BlastRadius radius, PointF location, Color colour, bool attachedToContent)
    {
      Colour = colour;
      Radius = radius;
      Location = location;
      AttachedToContent = attachedToContent;
      _animation = Animators.Unfinished(0.0, 1.0, Duration.Normal, Motion.Linear);
    }

    public DateTime Start => _animation.Time0;

    public DateTime End => _animation.Time1;

    public bool Sparkling => _animation.State != State.Finished;

    public BlastRadius Radius { get; }

    public Color Colour { get; }

    public PointF Location { get; }

    public bool AttachedToContent { get; }

    public void Draw(ControlGraphics graphics)
    {
      // Animate returns the current progress; once the run is finished nothing is drawn and
      // Sparkling turns false.
      var progress = graphics.AssociatedControl.Animate(_animation);
      if (_animation.State == State.Finished) { return; }

      var location = Location;
      if (AttachedToContent)
      {
        location = graphics.AssociatedControl.Map(location, CoordinateSystem.Content, CoordinateSystem.Control);
      }

      DrawBlast(graphics.Control, location, progress);
    }

    private void DrawBlast(global::Eto.Drawing.Graphics graphics, PointF at, double progress)
    {
      int rays;
      int extent;
      switch (Radius)
      {
        case BlastRadius.Tiny: rays = 4; extent = 10; break;
        case BlastRadius.Small: rays = 6; extent = 15; break;
        case BlastRadius.Medium: rays = 8; extent = 20; break;
        case BlastRadius.Large: rays = 10; extent = 25; break;
        default: throw new ArgumentOutOfRangeException("Unrecognised sparkle flavour: " + Radius.ToString());
      }

      double inner = _inner.Interpolate(progress);
      double outer = _outer.Interpolate(progress);
      inner *= extent;
      outer *= extent;
      // Keeps each ray at least half a unit long; at progress 1 both radii equal extent, so a
      // Medium ray runs from 20 to 20.5.
      outer = Math.Max(outer, inner + 0.5);

      float alpha = (float)_alpha.Interpolate(progress);
      // The clamp keeps any spline overshoot between knots out of the colour's alpha.
      alpha = alpha.Clip(0, 1);

      var brush = new global::Eto.Drawing.Pen(new Color(Colour, alpha), 3.0f);
      brush.LineCap = PenLineCap.Round;
      for (int i = 0; i < rays; i++)
      {
        double angle = 2 * System.Math.PI * ((double)i / rays);
        // All rays turn together by progress squared radians: slowly at first, and one radian by
        // the end.
        angle -= progress * progress;
        double x1 = at.X + inner * Math.Cos(angle);
        double y1 = at.Y + inner * Math.Sin(angle);
        double x2 = at.X + outer * Math.Cos(angle);
        double y2 = at.Y + outer * Math.Sin(angle);
        graphics.DrawLine(brush, (float)x1, (float)y1, (float)x2, (float)y2);
      }
      brush.Dispose();
    }
  }
}
