using System;
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;

namespace Grasshopper2.UI.Sparkles
{
    /// <summary>
    /// Draws an animation designed to attract the attention of users.
    /// </summary>
    public sealed class NoticeSparkle : ISparkle
    {
        private const float ArrowHead = 8;
        private const float ArrowShaft = 16;
        private const float ArrowThickness = 4;
        private const double ArrowStartHeight = 8;
        private const double ArrowBounceHeight = 12;
        private const int ArrowBounces = 2;
        private static readonly TimeSpan ArrowDuration = TimeSpan.FromMilliseconds(1500);

        /// <summary>
        /// Disc radius profile over t in 0..10, which is normalised time × 10. It grows to full
        /// size by 1.5, holds until 8, then shrinks to 0 by 10.
        /// </summary>
        private static readonly MathNet.Numerics.Interpolation.IInterpolation _radius = MathNet.Numerics.Interpolation.CubicSpline.InterpolateNatural(
        [
            0,
            0.5,
            1.5,
            8.0,
            9.0,
            10.0
          ], [
            0,
            0.665,
            1,
            1,
            0.835,
            0
          ]);
        /// <summary>
        /// Icon scale over t in 1..9. It grows from 0 to 1 between 1 and 3, then from 1 to 2
        /// between 7 and 9. Draw only consults it outside 3..7.
        /// </summary>
        private static readonly MathNet.Numerics.Interpolation.IInterpolation _shape = MathNet.Numerics.Interpolation.CubicSpline.InterpolateNatural(
        [
            1,
            2,
            3,
            7,
            8,
            9
          ], [
            0,
            0.83,
            1,
            1,
            1.17,
            2
          ]);
        private readonly Animated<double> _animation;
        private readonly AnimatedPath _path;

        /// <summary>
        /// Initialises a new instance of the <see cref="NoticeSparkle"/> class.
        /// </summary>
        /// <param name="notice">Notice to display.</param>
        /// <param name="location">Centre location to display notice.</param>
        /// <param name="attachedToContent"><c>true</c> if <paramref name="location"/> is defined in content coordinates; otherwise <c>false</c>.</param>
        public NoticeSparkle(NoticeType notice, PointF location, bool attachedToContent) : this(notice, () => location, attachedToContent)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="NoticeSparkle"/> class.
        /// </summary>
        /// <param name="notice">Notice to display.</param>
        /// <param name="location">Function that returns the centre location to display notice. Use a function that can return different values in order to track a moving object.</param>
        /// <param name="attachedToContent"><c>true</c> if <paramref name="location"/> is defined in content coordinates; otherwise <c>false</c>.</param>
        public NoticeSparkle(NoticeType notice, Func<PointF> location, bool attachedToContent) : this(notice, location, attachedToContent, DefaultForeColour(notice))
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="NoticeSparkle"/> class.
        /// </summary>
        /// <param name="notice">Notice to display.</param>
        /// <param name="location">Function that returns the centre location to display notice. Use a function that can return different values in order to track a moving object.</param>
        /// <param name="attachedToContent"><c>true</c> if <paramref name="location"/> is defined in content coordinates; otherwise <c>false</c>.</param>
        /// <param name="colour">Notice colour.</param>
        public NoticeSparkle(NoticeType notice, Func<PointF> location, bool attachedToContent, Color colour)
        {
            Notice = notice;
            ForeColour = colour;
            AttachedToContent = attachedToContent;
            Location = location ?? throw new ArgumentNullException(nameof(location));

            // Arrows use a fixed 1.5 s linear timeline and need no icon path. All other notices
            // get a path from the switch below.
            if (IsArrow)
            {
                _animation = Animated<double>.CreateUnfinished(0, 1.0, ArrowDuration, Motion.Linear, Interpolators.Interpolate);
            }
            else
            {
                _animation = Animators.Unfinished(0, 1.0, Duration.Torpid, Motion.Linear);
                switch (notice)
                {
                    case NoticeType.Attention:
                        _path = AnimatedPath.CreateMessagePath(6);
                        break;

                    case NoticeType.Success:
                        _path = AnimatedPath.CreateSuccessPath(7);
                        break;

                    case NoticeType.Warning:
                        _path = AnimatedPath.CreateWarningPath(6);
                        break;

                    case NoticeType.Failure:
                        _path = AnimatedPath.CreateErrorPath(5);
                        break;

                    default:
                        // Arrow types never reach this switch. Any other value outside the four
                        // icon types is rejected here.
                        throw new ArgumentOutOfRangeException(nameof(notice), notice, null);
                }
            }
        }

        /// <summary>
        /// Time at which the notice animation begins.
        /// </summary>
        public DateTime Start => _animation.Time0;

        /// <summary>
        /// Time by which the animation of the notice must have finished.
        /// </summary>
        public DateTime End => _animation.Time1;

        /// <summary>
        /// <c>true</c> if the animation has started and not yet finished.
        /// </summary>
        public bool Sparkling => !(_animation.State == State.Finished);

        /// <summary>
        /// Notice that is being displayed.
        /// </summary>
        public NoticeType Notice { get; }

        /// <summary>
        /// Function that returns the centre location to display notice. Use a function that can return different values in order to track a moving object.
        /// </summary>
        public Func<PointF> Location { get; }

        /// <summary>
        /// Is the point defining <see cref="Location"/> defined in terms of content coordinates?
        /// </summary>
        public bool AttachedToContent { get; }

        /// <summary>
        /// Colour that the notice will be drawn in.
        /// </summary>
        public Color ForeColour { get; }

        /// <summary>
        /// Relies on the four arrow values being contiguous in NoticeType, from ArrowUp to
        /// ArrowRight.
        /// </summary>
        private bool IsArrow => Notice is >= NoticeType.ArrowUp and <= NoticeType.ArrowRight;

        /// <summary>
        /// Draws the notice.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        public void Draw(ControlGraphics graphics)
        {
            double time = graphics.AssociatedControl.Animate(_animation);
            if (_animation.State == State.Finished)
            {
                return;
            }

            PointF at = Location();
            if (AttachedToContent)
            {
                // Everything is drawn in control coordinates, so the line width and icon size stay
                // constant at any zoom level.
                at = graphics.AssociatedControl.Map(at, CoordinateSystem.Content, CoordinateSystem.Control);
            }

            if (IsArrow)
            {
                DrawArrow(graphics.Control, at, time);
                return;
            }

            // Maps normalised time 0..1 onto the 0..10 domain of the two spline profiles.
            double t = time * 10;
            DrawDisc(graphics.Control, at, t);
            DrawShape(graphics.Control, at, t);
        }

        private Color BackColour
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

                    default:
                        // Fallback for values with no disc colour, such as arrows, which never
                        // draw a disc.
                        return Colors.Fuchsia;
                }
            }
        }

        private static Color DefaultForeColour(NoticeType notice)
        {
            switch (notice)
            {
                case NoticeType.Attention:
                case NoticeType.Success:
                case NoticeType.Failure:
                case NoticeType.Warning:
                    return Colors.White;

                case >= NoticeType.ArrowUp and <= NoticeType.ArrowRight:
                    return Colors.Purple;

                default:
                    return Colors.Cyan;
            }
        }

        private void DrawArrow(Graphics graphics, PointF tip, double progress)
        {
            // The head barbs sit at 45° to the shaft. The unnormalised diagonal (back + side) has
            // length √2, so scaling by √0.5 gives each barb a length equal to ArrowHead.
            double apexMulDist = Math.Sqrt(0.5);
            // Square roots of the heights are used because, under a parabolic fall, the time spent
            // falling is proportional to √height.
            double startHeight = Math.Sqrt(ArrowStartHeight);
            double bounceHeight = Math.Sqrt(ArrowBounceHeight);

            // This is the fraction of the timeline taken by the initial drop, and likewise by the
            // final rise. With heights 8 and 12 and 2 bounces it is √8 / (2√8 + 4√12) ≈ 2.83 /
            // 19.51 ≈ 0.145.
            double bounceTime = startHeight / (2 * startHeight + ArrowBounces * 2 * bounceHeight);
            double bounceBegin = bounceTime;
            double bounceEnd = 1 - bounceTime;
            double startScale;
            double apexScale;
            if (progress < bounceBegin || progress > bounceEnd)
            {
                // Stretch runs from 0 at the outer ends to 1 at the bounce boundary. The offset
                // falls from 8 to 0 while the arrow grows in from zero length, and the reverse
                // happens at the end.
                double stretch = progress < bounceBegin ? progress / bounceTime : (1 - progress) / bounceTime;
                startScale = ArrowStartHeight * (1 - stretch * stretch);
                apexScale = 1 - (1 - stretch) * (1 - stretch);
            }
            else
            {
                //First shift the range to {0,1,2,...,ArrowBounces} to see which bounce we are on
                double offset = 2 * (progress - bounceBegin) / (bounceEnd - bounceBegin);
                // Phase sweeps from -1 to 1 within each bounce. The height 12 × (1 − phase²) is 0
                // at both ends of a bounce and peaks at 12 in its middle.
                double phase = 2 * (offset - Math.Floor(offset)) - 1;
                startScale = ArrowBounceHeight * (1 - phase * phase);
                apexScale = 1;
            }

            PointF direction;
            switch (Notice)
            {
                case NoticeType.ArrowUp:
                    direction = new PointF(0, -1);
                    break;

                case NoticeType.ArrowRight:
                    direction = new PointF(1, 0);
                    break;

                case NoticeType.ArrowLeft:
                    direction = new PointF(-1, 0);
                    break;

                default:
                    direction = new PointF(0, 1);
                    break;
            }

            // directionK points from the tip back along the shaft. directionT is perpendicular to
            // it and separates the two barbs.
            PointF directionK = new(-direction.X, -direction.Y);
            PointF directionT = new(-direction.Y, direction.X);
            // The arrow is drawn from start, which is offset back from the tip by the bounce
            // height. At the bottom of each bounce, start touches the tip.
            PointF start = new(tip.X + directionK.X * (float)startScale, tip.Y + directionK.Y * (float)startScale);
            float shaft = ArrowShaft * (float)apexScale;
            float head = ArrowHead * (float)apexScale * (float)apexMulDist;
            PointF main = new(start.X + directionK.X * shaft, start.Y + directionK.Y * shaft);
            PointF side = new(start.X + (directionK.X + directionT.X) * head, start.Y + (directionK.Y + directionT.Y) * head);
            PointF apex = new(start.X + (directionK.X - directionT.X) * head, start.Y + (directionK.Y - directionT.Y) * head);

            using Pen pen = new(ForeColour, ArrowThickness);
            pen.LineCap = PenLineCap.Round;
            graphics.DrawLine(pen, start, main);
            graphics.DrawLine(pen, start, side);
            graphics.DrawLine(pen, start, apex);
        }

        private void DrawDisc(Graphics graphics, PointF at, double time)
        {
            // The peak radius is 10 pixels, since the spline peaks at 1.
            double radius = 10 * _radius.Interpolate(time);
            // Near-zero radii are skipped, so no speck is drawn at the very start and end of the
            // animation.
            if (radius < 0.2f)
            {
                return;
            }

            Color colour = BackColour;
            CircleF circle = new(at, (float)radius);

            graphics.FillCircle(colour, circle);
            graphics.DrawCircle(colour.Darken(0.4f), 2, circle);
        }

        private void DrawShape(Graphics graphics, PointF at, double time)
        {
            // The icon shows only while the disc is large, between t 1 and 9. Outside that range
            // the shape spline is 0 or undefined.
            if (time <= 1 || time >= 9)
            {
                return;
            }

            double size = 1;
            if (time is < 3 or > 7)
            {
                size = _shape.Interpolate(time);
            }

            using Pen pen = new(ForeColour, 3);
            pen.LineCap = PenLineCap.Round;
            _path.Draw(graphics, pen, size, at);
        }
    }
}
