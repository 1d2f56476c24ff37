/*
 * Draws a white four-pointed star that travels along a line between two points, growing, spinning
 * and shrinking as one animation runs. The end points are read through delegates on every Draw, so
 * the star follows them if they move; the fixed-point constructor wraps its points in delegates.
 * The position is interpolated at the current progress and mapped from content to control space
 * when attached.
 */
using System;

using Eto.Drawing;

using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.Sparkles
{
  public sealed class EdgeSparkle : ISparkle
  {
    private readonly Animated<double> _animation;

    public EdgeSparkle(PointF edge0, PointF edge1, bool attachedToContent)
      : this(() => edge0, () => edge1, attachedToContent)
    { }

    public EdgeSparkle(Func<PointF> edge0, Func<PointF> edge1, bool attachedToContent)
    {
      if (edge0 is null) { throw new ArgumentNullException(nameof(edge0)); }
      if (edge1 is null) { throw new ArgumentNullException(nameof(edge1)); }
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

    public void Draw(ControlGraphics graphics)
    {
      var progress = graphics.AssociatedControl.Animate(_animation);
      if (_animation.State == State.Finished) { return; }

      // Evaluated each frame; at progress 0.25 the star sits a quarter of the way from edge0 to
      // edge1.
      var edge0 = Edge0();
      var edge1 = Edge1();
      var between = edge0 + (float)progress * (edge1 - edge0);
      var location = between;
      if (AttachedToContent)
      {
        location = graphics.AssociatedControl.Map(location, CoordinateSystem.Content, CoordinateSystem.Control);
      }

      double time = progress;
      DrawShape(graphics.Control, location, time);
    }

    private void DrawShape(global::Eto.Drawing.Graphics graphics, PointF at, double time)
    {
      // Zero and one are skipped; at those times the scale factor below is zero.
      if (time <= 0 || time >= 1) { return; }

      var shape = new GraphicsPath();
      // Four curves pinch into a star whose arm tips lie 15 units from the centre.
      shape.AddBezier(new PointF(0, -15), new PointF(0, -3), new PointF(3, 0), new PointF(15, 0));
      shape.AddBezier(new PointF(15, 0), new PointF(3, 0), new PointF(0, +3), new PointF(0, +15));
      shape.AddBezier(new PointF(0, 15), new PointF(0, 3), new PointF(-3, 0), new PointF(-15, 0));
      shape.AddBezier(new PointF(-15, 0), new PointF(-3, 0), new PointF(0, -3), new PointF(0, -15));

      var translate = Matrix.FromTranslation(at.X, at.Y);
      Matrix.Scale(
        translate,
        (0.5f + 0.5f * -(float)Math.Cos(time * 2.0 * Math.PI))
      );
      // One full turn over the animation.
      translate.Rotate((float)time * 360.0f);
      shape.Transform(translate);
      graphics.FillPath(Colors.White, shape);

      shape.Dispose();
    }
  }
}
