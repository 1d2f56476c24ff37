/*
 * Moves a four-pointed star along a line between two points; it grows to full size halfway and
 * shrinks back while turning one full revolution. The endpoints are functions evaluated on every
 * Draw, so the edge may move while the sparkle plays; the fixed-point constructor wraps its points
 * in lambdas. Draw advances a linear animation, interpolates the position and maps it to control
 * coordinates when attached, and DrawShape builds and transforms the star.
 */
using System;
using Eto.Drawing;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using JetBrains.Annotations;

namespace Grasshopper.UI.Sparkles
{
  /// <summary>
  /// Representing a sparkle spawning from a rectangle edge,
  /// and vanishing after a while.
  /// </summary>
  public sealed class EdgeSparkle : ISparkle
  {
    readonly Animated<double> _animation;

    /// <summary>
    /// Initialises a moving sparkle, with the given trail.
    /// </summary>
    public EdgeSparkle(PointF edge0, PointF edge1, bool attachedToContent)
      : this(() => edge0, () => edge1, attachedToContent) { }

    /// <summary>
    /// Initialises a moving sparkle, with the given trail.
    /// </summary>
    public EdgeSparkle(Func<PointF> edge0, Func<PointF> edge1, bool attachedToContent)
    {
      // Draw invokes both delegates without checking them, so nulls are rejected here.
      if (edge0 == null) { throw new ArgumentNullException(nameof(edge0)); }
      if (edge1 == null) { throw new ArgumentNullException(nameof(edge1)); }
      Edge0 = edge0;
      Edge1 = edge1;
      AttachedToContent = attachedToContent;
      _animation = Animators.Unfinished(0.0, 1.0, Duration.Tedious, Motion.Linear);
    }

    public DateTime Start => _animation.Time0;
    public DateTime End => _animation.Time1;
    public bool Sparkling => _animation.State != State.Finished;

    public Func<PointF> Edge0 { get; }

    public Func<PointF> Edge1 { get; }

    public bool AttachedToContent { get; }

    public void Draw([NotNull] ControlGraphics graphics)
    {
      var time = graphics.AssociatedControl.Animate(_animation);
      if (_animation.State == State.Finished) { return; }
      var p0 = Edge0();
      var p1 = Edge1();
      // Linear interpolation along the edge: at time 0.25 the star sits a quarter of the way from
      // p0 to p1.
      var at = p0 + (float)time * (p1 - p0);
      if (AttachedToContent)
        at = graphics.AssociatedControl
          .Map(at, CoordinateSystem.Content, CoordinateSystem.Control);
      var progress = time;
      DrawShape(graphics.Control, at, progress);
    }

    void DrawShape(Graphics graphics, PointF at, double time)
    {
      // At both ends the scale factor below is zero, so there is nothing to draw.
      if (time <= 0.0 || time >= 1.0) { return; }

      // Four Bézier arcs with control points pulled towards the origin form a concave star with
      // tips at ±15 on each axis, centred on the origin so the matrix alone places it.
      var polygon = new GraphicsPath();
      polygon.AddBezier(
        new PointF(0, -15), new PointF(0, -3),
        new PointF(3, 0), new PointF(15, 0));
      polygon.AddBezier(
        new PointF(15, 0), new PointF(3, 0),
        new PointF(0, 3), new PointF(0, 15));
      polygon.AddBezier(
        new PointF(0, 15), new PointF(0, 3),
        new PointF(-3, 0), new PointF(-15, 0));
      polygon.AddBezier(
        new PointF(-15, 0), new PointF(-3, 0),
        new PointF(0, -3), new PointF(0, -15));

      var m = Matrix.FromTranslation(at.X, at.Y);
      // The factor 0.5 − 0.5·cos(2πt) is 0 at t = 0, 0.5 at t = 0.25, 1 at t = 0.5 and back to 0
      // at t = 1.
      Matrix.Scale(m, 0.5f + 0.5f * -(float)Math.Cos(time * 2.0 * Math.PI));
      // One full turn over the whole animation.
      m.Rotate((float)time * 360);
      polygon.Transform(m);

      graphics.FillPath(Colors.White, polygon);
      polygon.Dispose();
    }

  }
}
