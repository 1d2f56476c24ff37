using System;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Animation;
using Grasshopper2.UI.Flex;
using Matrix = Eto.Drawing.Matrix;

namespace Grasshopper2.UI.Sparkles
{
    /// <summary>
    /// Draws a moving highlight across the surface of a rectangle.
    /// </summary>
    public sealed class FaceSparkle : ISparkle
    {
        /// <summary>
        /// Side length of one texture tile in pixels. The shimmer bitmap is three tiles wide and
        /// one tile tall, so 100 gives a 300×100 bitmap.
        /// </summary>
        private static readonly int _textureSize = 100;
        private static readonly object _lock = new();
        private static Bitmap _texture;
        private readonly Animated<double> _animation;

        /// <summary>
        /// Initialises a new instance of the <see cref="FaceSparkle"/> class.
        /// </summary>
        /// <param name="face">Surface to highlight.</param>
        /// <param name="attachedToContent"><c>true</c> if <paramref name="face"/> is defined in content coordinates; otherwise <c>false</c>.</param>
        public FaceSparkle(RectangleF face, bool attachedToContent) : this(RecToPath(face), attachedToContent)
        {
        }

        private static GraphicsPath RecToPath(RectangleF rec)
        {
            GraphicsPath path = new();
            path.AddRectangle(rec);
            return path;
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="FaceSparkle"/> class.
        /// </summary>
        /// <param name="face">Surface to highlight.</param>
        /// <param name="attachedToContent"><c>true</c> if <paramref name="face"/> is defined in content coordinates; otherwise <c>false</c>.</param>
        public FaceSparkle(GraphicsPath face, bool attachedToContent) : this(() => face, attachedToContent)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="FaceSparkle"/> class.
        /// </summary>
        /// <param name="face">Function that returns the area to highlight. Use a function that can return different surfaces in order to track a moving or resizeable object.</param>
        /// <param name="attachedToContent"><c>true</c> if <paramref name="face"/> is defined in content coordinates; otherwise <c>false</c>.</param>
        public FaceSparkle(Func<GraphicsPath> face, bool attachedToContent)
        {
            Face = face ?? throw new ArgumentNullException(nameof(face));
            AttachedToContent = attachedToContent;
            // Runs once from 0 to 1. The value drives both the sweep offset and the fade in Draw.
            _animation = Animators.Unfinished(0, 1.0, Duration.Slow, Motion.EaseIn);
            // Builds the shared texture up front, so a failure surfaces at construction rather
            // than as a silently skipped draw.
            _ = Texture ?? throw new InvalidProgramException("Shimmer texture could not be created.");
        }

        /// <summary>
        /// Time at which the animation begins.
        /// </summary>
        public DateTime Start => _animation.Time0;

        /// <summary>
        /// Time by which the animation must have completed.
        /// </summary>
        public DateTime End => _animation.Time1;

        /// <summary>
        /// <c>true</c> if the animation has started and not yet finished.
        /// </summary>
        public bool Sparkling => !(_animation.State == State.Finished);

        /// <summary>
        /// Are the points defining <see cref="Face"/> defined in terms of content coordinates?
        /// </summary>
        public bool AttachedToContent { get; }

        /// <summary>
        /// Function that returns the area to highlight. Use a function that can return different surfaces in order to track a moving or resizeable object.
        /// </summary>
        public Func<GraphicsPath> Face { get; }

        /// <summary>
        /// Animates the shimmer.
        /// </summary>
        /// <param name="graphics">Graphics object.</param>
        public void Draw(ControlGraphics graphics)
        {
            // The animation must be advanced before its state is read, otherwise the finished
            // check would see the previous frame.
            double time = graphics.AssociatedControl.Animate(_animation);
            if (_animation.State == State.Finished)
            {
                return;
            }

            // The face is fetched on every frame so that a moving or resizing shape is tracked. A
            // null face skips the frame but does not end the animation.
            GraphicsPath path = Face();
            if (path is null)
            {
                return;
            }

            Bitmap texture = Texture;
            if (texture is null)
            {
                return;
            }

            RectangleF bbox = path.Bounds;
            // Tiles are scaled to the larger side of the bounds, so the diagonal band spans the
            // whole shape whatever its aspect ratio.
            float d = Math.Max(bbox.Width, bbox.Height);
            // Opacity starts at 0.25, passes 1 before mid-sweep, and is clipped there. For
            // example, time 0.5 gives 1.25, which is clipped to 1, and time 0 gives 0.25.
            double a = 0.25 + Math.Sin(time * Math.PI);
            TextureBrush brush = new(texture, (float)a.Clip(0, 1));

            float step = d / _textureSize;
            // Offset equals time × 2 × d. With d = 50, step is 0.5 and the 300-pixel texture
            // becomes 150 wide. At time 1 the texture has slid 100 units left, carrying the band
            // from x 50..100 across to the far side of the shape.
            float flow = (float)time * step * 2 * _textureSize;
            IMatrix s = Matrix.FromScale(step, step);
            IMatrix t = Matrix.FromTranslation(bbox.Left - flow, bbox.Top);
            // Scale is applied before translation, so the offset is in canvas units rather than
            // tile units.
            IMatrix m = Matrix.Multiply(s, t);
            brush.Transform = m;

            Graphics g = AttachedToContent ? graphics.Content : graphics.Control;
            g.FillPath(brush, path);
            brush.Dispose();
        }

        private static Bitmap Texture
        {
            get
            {
                // The texture is built once and shared by every instance. It is static and is
                // never disposed here.
                if (_texture == null)
                {
                    lock (_lock)
                    {
                        Bitmap building = new(_textureSize * 3, _textureSize, PixelFormat.Format32bppRgba);
                        Graphics g = new(building);
                        g.Clear(Colors.Transparent);
                        // The gradient runs top to bottom, from opaque white at y 0 to transparent
                        // at one tile height. This makes the band fade downward.
                        LinearGradientBrush brush = new(new Color(1, 1, 1, 1), new Color(1, 1, 1, 0), new PointF(0, 0), new PointF(0, _textureSize))
                        {
                            Wrap = GradientWrapMode.Pad
                        };
                        // A slanted parallelogram occupying the middle tile, from x 1.0 to 2.0
                        // tiles. The outer tiles stay transparent, so the band enters and leaves
                        // the shape cleanly.
                        PointF[] pts =
                        [
                            new PointF(1.0f * _textureSize, 0.0f * _textureSize),
                            new PointF(1.5f * _textureSize, 0.0f * _textureSize),
                            new PointF(2.0f * _textureSize, 1.0f * _textureSize),
                            new PointF(1.5f * _textureSize, 1.0f * _textureSize)
                        ];
                        g.FillPolygon(brush, pts);
                        brush.Dispose();
                        g.Dispose();

                        _texture = building;
                    }
                }

                return _texture;
            }
        }
    }
}
