/*
 * Draws a burst of short radial strokes around a point that spread outwards, twist and fade as one
 * animation runs from 0 to 1. Each Draw advances that animation through the associated control
 * and, when the sparkle is attached to content, maps the location from content to control
 * coordinates. DrawBlast then takes a spoke count and spread from Radius, samples three spline
 * curves for the inner end, the outer end and the opacity, and strokes one line per spoke. Once
 * the animation reports Finished, nothing is drawn and Sparkling turns false.
 */
using Eto.Drawing;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using Grasshopper.Extensions;
using MathNet.Numerics.Interpolation;
using JetBrains.Annotations;
using System;

namespace Grasshopper.UI.Sparkles
{
  /// <summary>
  /// Boom.
  /// </summary>
  public sealed class BlastSparkle : ISparkle
  {
    readonly Animated<double> _animation;

    /// <summary>
    /// Opacity against progress: fully opaque until 0.4, down to 0.65 at 0.8 and gone at 1.0.
    /// </summary>
    static readonly IInterpolation _alpha = CubicSpline.InterpolateNatural(new[] { 0.0, 0.4, 0.8, 1.0 }, new[] { 1.0, 1.0, 0.65, 0.0 });
    /// <summary>
    /// Inner stroke end as a fraction of the spread; it lags behind the outer curve, so spokes
    /// first lengthen and then shorten as the inner end catches up.
    /// </summary>
    static readonly IInterpolation _inner = CubicSpline.InterpolateNatural(new[] { 0.0, 0.2, 0.6, 1.0 }, new[] { 0.0, 0.1, 0.8, 1.0 });
    /// <summary>
    /// Outer stroke end as a fraction of the spread; it rises quickly, reaching 0.9 by progress
    /// 0.5.
    /// </summary>
    static readonly IInterpolation _outer = CubicSpline.InterpolateNatural(new[] { 0.0, 0.15, 0.5, 1.0 }, new[] { 0.0, 0.4, 0.9, 1.0 });

    public BlastSparkle(BlastRadius radius, PointF location, Color colour)
      : this(radius, location, colour, true)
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

    public void Draw([NotNull] ControlGraphics graphics)
    {
      var time = graphics.AssociatedControl.Animate(_animation);
      // Animate runs before this check, so the call that finishes the animation is also the one
      // that stops drawing.
      if (_animation.State == State.Finished) { return; }
      var at = Location;
      if (AttachedToContent)
        at = graphics.AssociatedControl
          .Map(at, CoordinateSystem.Content, CoordinateSystem.Control);
      DrawBlast(graphics.Control, at, time);
    }

    void DrawBlast(Graphics graphics, PointF at, double progress)
    {
      int spokes;
      int spread;

      switch (Radius)
      {
        case BlastRadius.Tiny:
          spokes = 4;
          spread = 10;
          break;
        case BlastRadius.Small:
          spokes = 6;
          spread = 15;
          break;
        case BlastRadius.Medium:
          spokes = 8;
          spread = 20;
          break;
        case BlastRadius.Large:
          spokes = 10;
          spread = 25;
          break;
        default:
          // Any Radius value not listed above has no spoke layout and is rejected.
          throw new ArgumentOutOfRangeException(
            "Unrecognised sparkle flavour: " + Radius.ToString());
      }

      var spreadi = _inner.Interpolate(progress);
      var spreado = _outer.Interpolate(progress);
      spreadi *= spread;
      spreado *= spread;
      // Both curves start at 0 and end at 1, so at those moments the stroke would have no length;
      // this keeps it at least half a unit long. For Medium at progress 1, both ends are 20 and
      // the outer end becomes 20.5.
      spreado = Math.Max(spreado, spreadi + 0.5); // Outside > inside
      var α = (float)_alpha.Interpolate(progress);
      // A natural cubic spline can overshoot between its knots, so the alpha is clipped into the
      // valid colour range.
      α = α.Clip(0f, 1f);
      var pen = new Pen(new Color(Colour, α), 3f)
      { LineCap = PenLineCap.Round };

      for (int i = 0; i < spokes; i++)
      {
        // Spokes are evenly spaced, and subtracting progress squared turns all of them together by
        // up to one radian by the end. For Medium, spoke 2 sits at π/2 and has been turned by 0.25
        // rad at progress 0.5.
        var θ = 2 * Math.PI * ((double)i / spokes);
        θ -= progress * progress;   // Accelerating twisting motion.
        var xi = at.X + spreadi * Math.Cos(θ);
        var yi = at.Y + spreadi * Math.Sin(θ);
        var xo = at.X + spreado * Math.Cos(θ);
        var yo = at.Y + spreado * Math.Sin(θ);

        graphics.DrawLine(
          pen,
          (float)xi, (float)yi,
          (float)xo, (float)yo);
      }

      // A single pen serves every spoke and is released once they are all drawn.
      pen.Dispose();
    }

  }
}
