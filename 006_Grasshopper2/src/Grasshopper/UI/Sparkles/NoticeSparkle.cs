/*
 * Pops up a coloured disc with an animated symbol at a point, holds it, then shrinks it away. The
 * constructor chooses the AnimatedPath for the notice type, and BackColour and ForeColour choose
 * the colours; Location is a function evaluated on every Draw. Draw scales the 0–1 animation to
 * 0–10 to match the spline knots. The disc grows until 1.5, holds until 8 and is gone by 10, and
 * the symbol is drawn only between 1 and 9, with the disc painted first so the symbol lies on top.
 */
using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using Grasshopper.UI.Flex;
using JetBrains.Annotations;
using MathNet.Numerics.Interpolation;

namespace Grasshopper.UI.Sparkles
{
  /// <summary>
  /// Representing a notification that pops up and goes away.
  /// </summary>
  public sealed class NoticeSparkle : ISparkle
  {

    /// <summary>
    /// Disc radius factor: 0 at time 0, full at 1.5, still full at 8, then 0.835 at 9 and 0 at 10;
    /// DrawDisc multiplies it by 10.
    /// </summary>
    static readonly IInterpolation _radius = CubicSpline.InterpolateNatural(
      new[] { 0.0, 0.5, 1.5, 8.0, 9.0, 10.0 },
      new[] { 0.0, 0.665, 1.0, 1.0, 0.835, 0.0 });

    /// <summary>
    /// Shape parameter passed to the path: it rises from 0 to 1 between times 1 and 3, and from 1
    /// to 2 between 7 and 9.
    /// </summary>
    static readonly IInterpolation _shape = CubicSpline.InterpolateNatural(
      new[] { 1, 2, 3, 7, 8, 9.0 },
      new[] { 0, 0.83, 1.0, 1.0, 1.17, 2.0 });

    readonly Animated<double> _animation;
    readonly AnimatedPath _path;

    /// <summary>
    /// Initialises a sparkle with the given attributes.
    /// </summary>
    public NoticeSparkle(NoticeType notice, PointF location, bool attachedToContent)
      : this(notice, () => location, attachedToContent) { }

    /// <summary>
    /// Initialises a sparkle with the given attributes.
    /// </summary>
    public NoticeSparkle(NoticeType notice, Func<PointF> location, bool attachedToContent)
    {
      Notice = notice;
      AttachedToContent = attachedToContent;
      // Draw invokes Location without a check, so null is rejected here.
      Location = location ?? throw new ArgumentNullException(nameof(location));
      _animation = Animators.Unfinished(0.0, 1.0, Duration.Torpid, Motion.Linear);
      switch (notice)
      {
        case NoticeType.Attention:
          _path = AnimatedPath.CreateMessagePath(6f);
          break;
        case NoticeType.Success:
          _path = AnimatedPath.CreateSuccessPath(7);
          break;
        case NoticeType.Warning:
          _path = AnimatedPath.CreateWarningPath(6f);
          break;
        case NoticeType.Failure:
          _path = AnimatedPath.CreateErrorPath(5f);
          break;
        case NoticeType.ArrowUp:
          // The arrow angle is 270 for up, 0 for right, 90 for down and 180 for left.
          _path = AnimatedPath.CreateArrowPath(4f, 270);
          break;
        case NoticeType.ArrowRight:
          _path = AnimatedPath.CreateArrowPath(4f, 0);
          break;
        case NoticeType.ArrowDown:
          _path = AnimatedPath.CreateArrowPath(4f, 90);
          break;
        case NoticeType.ArrowLeft:
          _path = AnimatedPath.CreateArrowPath(4f, 180);
          break;
        default:
          // Every accepted notice type assigns _path, so Draw never meets a missing path.
          throw new ArgumentOutOfRangeException(nameof(notice), notice, null);
      }
    }

    public DateTime Start => _animation.Time0;
    public DateTime End => _animation.Time1;
    public bool Sparkling => _animation.State != State.Finished;

    public NoticeType Notice { get; }

    public Func<PointF> Location { get; }

    public bool AttachedToContent { get; }

    public void Draw([NotNull] ControlGraphics graphics)
    {
      // Animate runs before the Finished check, so the finishing frame draws nothing.
      var at = (double)graphics.AssociatedControl.Animate(_animation);
      if (_animation.State == State.Finished) { return; }
      var location = Location();
      if (AttachedToContent)
        location = graphics.AssociatedControl
          .Map(location, CoordinateSystem.Content, CoordinateSystem.Control);
      // Moves the animation into the spline time range: a value of 0.5 becomes 5, inside the hold.
      at *= 10.0;
      DrawDisc(graphics.Control, location, at);
      DrawShape(graphics.Control, location, at);
    }

    Color BackColour
    {
      get
      {
        switch (Notice)
        {
          case NoticeType.Attention:
            return Colors.SteelBlue;
          case NoticeType.Success:
            return Colors.SeaGreen;
          case NoticeType.Failure:
            return Colors.Crimson;
          case NoticeType.Warning:
            return Colors.Orange;
          case NoticeType.ArrowUp:
          case NoticeType.ArrowRight:
          case NoticeType.ArrowDown:
          case NoticeType.ArrowLeft:
            return Colors.Lavender;
          default:
            // The constructor already throws for types outside this list, so this branch is only a
            // fallback.
            return Colors.Fuchsia; // The colour of mistakes. 
        }
      }
    }
    Color ForeColour
    {
      get
      {
        switch (Notice)
        {
          case NoticeType.Attention:
          case NoticeType.Success:
          case NoticeType.Failure:
          case NoticeType.Warning:
            return Colors.White;
          case NoticeType.ArrowUp:
          case NoticeType.ArrowRight:
          case NoticeType.ArrowDown:
          case NoticeType.ArrowLeft:
            return Colors.Purple;
          default:
            return Colors.Cyan; // The colour of mistakes.
        }
      }
    }

    void DrawDisc(Graphics graphics, PointF at, double time)
    {
      var radius = 10.0 * _radius.Interpolate(time);
      // Below 0.2 units the disc is skipped; the radius is exactly 0 at times 0 and 10.
      if (radius < 0.2f) { return; }
      var back = BackColour;
      var circle = new CircleF(at, (float)radius);
      graphics.FillCircle(back, circle);
      // A 2-unit outline in a darker shade of the fill colour.
      graphics.DrawCircle(back.Darken(0.4f), 2f, circle);
    }

    void DrawShape(Graphics graphics, PointF at, double time)
    {
      // The symbol is hidden while the disc is still growing or already shrinking.
      if (time <= 1.0 || time >= 9.0) { return; }
      double shape = 1.0;
      // Between 3 and 7 the value is held at exactly 1 instead of being read from the spline, so
      // the symbol stays still during the hold; at time 2 the spline gives 0.83.
      if (time < 3.0 || time > 7.0) { shape = _shape.Interpolate(time); }
      // A new rounded pen is made and disposed on each call.
      using (var pen = new Pen(ForeColour, 3f) { LineCap = PenLineCap.Round })
      {
        _path.Draw(graphics, pen, shape, at);
      }
    }
  }
}
