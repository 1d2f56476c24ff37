using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using System;
using Eto.Drawing;

namespace Grasshopper.UI.Canvas
{
    /// <summary>
    /// Provides an abstract user interface tile.
    /// </summary>
    public abstract class Tile
    {
        #region Fields
        /// <summary>
        /// The rotation runs from 0 (face A shown) to 1 (face B shown). It starts finished at 0, so
        /// a new tile draws face A without animating.
        /// </summary>
        private Animated<Single> _rotation = Animators.Finished(0.0f, Duration.Normal, Motion.EaseInOut);

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new tile.
        /// </summary>
        /// <param name="kind">Tile kind.</param>
        protected Tile(TileKind kind)
        {
            Kind = kind;
            Colour = Colour = OpenColor.Pink8;
        }

        #endregion

        /// <summary>
        /// Gets the tile kind.
        /// </summary>
        public TileKind Kind { get; }

        /// <summary>
        /// Gets or sets the tile colour.
        /// </summary>
        public Color Colour { get; set; }

        /// <summary>
        /// Gets or sets the handler which can be used to invalidate this tile's canvas.
        /// </summary>
        internal Action Invalidate { get; set; }

        /// <summary>
        /// Gets a value which indicates whether the item can be rotated.
        /// </summary>
        internal Boolean CanRotate => Kind == TileKind.Restore || Kind == TileKind.File;

        /// <summary>
        /// Gets a value which indicates whether the item is currently rotating.
        /// </summary>
        internal Boolean IsRotating => _rotation.State != State.Finished;

        internal void Rotate()
        {
            // Retargeting only when the target differs stops every mouse move over a hovered tile
            // from restarting the animation and invalidating again.
            if (CanRotate && _rotation.Value1 != 1.0f)
            {
                // Adding a value to the animated field sets a new target to animate towards. It
                // does not add to the current angle, so 1 here means "turn to face B".
                _rotation += 1.0f;
                Invalidate?.Invoke();
            }
        }

        internal void Unrotate()
        {
            // Same guard as Rotate, so leaving an already unrotated tile does not trigger a
            // redraw.
            if (CanRotate && _rotation.Value1 != 0.0f)
            {
                // Setting the target to 0 turns the tile back to face A from wherever it is now,
                // including partway through a turn.
                _rotation += 0.0f;
                Invalidate?.Invoke();
            }
        }

        /// <summary>
        /// Gets or sets the tile bounds.
        /// </summary>
        public RectangleF Bounds { get; set; }

        /// <summary>
        /// Gets the angle of tile rotation.
        /// </summary>
        protected Single RotationAngle => _rotation.ValueNow;

        /// <summary>
        /// Triggers a tile click.
        /// </summary>
        /// <param name="canvas">Current canvas.</param>
        /// <param name="e">Click arguments.</param>
        public abstract void Click(Canvas canvas, Eto.Forms.MouseEventArgs e);

        /// <summary>
        /// Invoked to show a tooltip for a particular point in canvas space.
        /// </summary>
        /// <param name="point">Mouse location.</param>
        public abstract void ShowTooltip(PointF point);

        /// <summary>
        /// Invoked to draw this tile.
        /// </summary>
        /// <param name="context">Drawing context.</param>
        public void Draw(Context context)
        {
            Color back = Colour;
            Color fore = Colour.Contrast(0.9f);

            // The angle is read through the context so the current frame takes its value from the
            // running animation.
            var angle = context.Animate(_rotation);

            // Within 0.01 of either end the tile is drawn flat. This avoids a near-zero horizontal
            // scale and a face that is almost invisible.
            if (angle <= 0.01f)
            {
                DrawA(context, back, fore);
            }
            else if (angle >= 0.99f)
            {
                DrawB(context, back, fore);
            }
            else if (angle <= 0.5f)
            {
                DrawAA(context, back, fore, angle);
            }
            else
            {
                DrawBB(context, back, fore, angle);
            }
        }

        /// <summary>
        /// Invoked to draw the (A) aspect of the tile.
        /// 
        /// This is the titular aspect that  is shown by default.
        /// The face it shows is entirely controlled by the tile itself.
        /// </summary>
        /// <param name="graphics">Drawing context.</param>
        /// <param name="frame">Inner boundary.</param>
        /// <param name="back">Background colour.</param>
        /// <param name="fore">Foreground colour.</param>
        protected abstract void DrawFaceA(Graphics graphics, RectangleF frame, Color back, Color fore);

        /// <summary>
        /// Invoked to draw the (B) aspect of the tile.
        /// 
        /// This is the aspect that is displayed on the back of the tile.
        /// </summary>
        /// <param name="graphics">Drawing context.</param>
        /// <param name="frame">Inner boundary.</param>
        /// <param name="back">Background colour.</param>
        /// <param name="fore">Foreground colour.</param>
        protected abstract void DrawFaceB(Graphics graphics, RectangleF frame, Color back, Color fore);

        private void DrawA(Context context, Color back, Color fore)
        {
            // Inset of 3 on every side leaves a border; for example a 150x80 tile gets a 144x74
            // face frame.
            var inner = Bounds.AdjustSides(-3f);

            context.Graphics.FillRectangle(back, Bounds);
            // The face drawing is clipped to the inset frame so it cannot paint over the border.
            // The clip is reset afterwards so later tiles are not clipped.
            context.Graphics.SetClip(inner);

            DrawFaceA(context.Graphics, inner, back, fore);
            context.Graphics.ResetClip();
        }

        private void DrawB(Context context, Color back, Color fore)
        {
            var inner = Bounds.AdjustSides(-3f);

            context.Graphics.FillRectangle(back, Bounds);
            context.Graphics.SetClip(inner);

            DrawFaceB(context.Graphics, inner, back, fore);
            context.Graphics.ResetClip();
        }

        private void DrawAA(Context context, Color back, Color fore, Single angle)
        {
            // Get basic rotation contour.
            Rotation(angle, Bounds, out PointF uL, out PointF lL, out PointF uR, out PointF lR);

            // Set up the rotation frames.
            var outer = Bounds;
            var inner = Bounds.AdjustSides(-3f);

            // Darken the background appropriately.
            back = back.Darken(0.5f * angle);
            // The colour darkens as the tile turns away, by up to 25% at angle 0.5, to fake
            // shading.
            fore = fore.Darken(0.5f * angle);

            context.Graphics.FillPolygon(back, uL, uR, lR, lL);

            // The transform is restored when the block ends, so the squash does not carry over to
            // other tiles.
            using (context.Graphics.SaveTransformState())
            {
                // Use XAxis difference to estimate scale effect.
                var scaleX = (uR.X - uL.X) / outer.Width;

                // Set up the matrix/transformation.
                context.Graphics.MultiplyTransform(Matrix.FromScaleAt(new SizeF(scaleX, 1.0f), outer.Center));

                // Draw the face with newly transformed coordinates.
                DrawFaceA(context.Graphics, inner, back, fore);
            }
        }

        private void DrawBB(Context context, Color back, Color fore, Single angle)
        {
            // Get basic rotation contour.
            Rotation(angle, Bounds, out PointF uL, out PointF lL, out PointF uR, out PointF lR);

            // Set up the rotation frames.
            var outer = Bounds;

            // Brighten the background appropriately.
            back = back.Lighten(0.5f * (1.0f - angle));
            // Mirrors the darkening in DrawAA: at 0.5 the colour is lightened by 25%, and it goes
            // back to the plain colour at 1.
            fore = fore.Lighten(0.5f * (1.0f - angle));

            // In the second half uR lies left of uL, so the corners are listed in this order to
            // keep the polygon wound the same way.
            context.Graphics.FillPolygon(back, uR, uL, lL, lR);

            using (context.Graphics.SaveTransformState())
            using (var clip = new GraphicsPath())
            {
                // Use XAxis difference to estimate scale effect.
                var scaleX = (uL.X - uR.X) / outer.Width;

                // Shrink the border by the angle.
                // On right angle this would be 3 creating an even border of 6 overall.
                var shrinkBorder = 3 * scaleX;

                // Set up the clip contour.
                clip.AddLines(
                    uR.Move(+shrinkBorder, +3),
                    uL.Move(-shrinkBorder, +3),
                    lL.Move(-shrinkBorder, -3),
                    lR.Move(+shrinkBorder, -3));
                // Clipping to the inset outline clips in untransformed space, so the border
                // follows the squashed tile instead of the full bounds.
                clip.CloseFigure();

                // Set up the inner frame rotated.
                var inner = outer.AdjustSides(-shrinkBorder, -3 + 3);

                // Set up the matrix/transformation.
                context.Graphics.SetClip(clip);
                context.Graphics.MultiplyTransform(Matrix.FromScaleAt(new SizeF(scaleX, 1.0f), outer.Center));

                // Draw the face with newly transformed coordinates.
                DrawFaceB(context.Graphics, inner, back, fore);
                // Only the clip is reset here; the transform is restored when the transform-state
                // scope is disposed.
                context.Graphics.ResetClip();
            }
        }

        /// <summary>
        /// Moves the four corners to fake a turn about the vertical centre line. The top edge tips
        /// one way and the bottom the other, which gives perspective.
        /// </summary>
        private void Rotation(Single angle, RectangleF box, out PointF upperL, out PointF lowerL, out PointF upperR, out PointF lowerR)
        {
            // Determine original box corners.
            upperL = box.TopLeft;
            upperR = box.TopRight;
            lowerL = box.BottomLeft;
            lowerR = box.BottomRight;

            // Center line is midpoint between upper left and upper right.
            var center = 0.5f * upperL + 0.5f * upperR;

            // Semi major axis is half of width.
            var major = 0.5f * (upperR.X - upperL.X);

            // Minor axis is one tenth of the semi major axis.
            var minor = 0.1f * major;

            // Use simple parametric equation to place corners along simulated ellipse.
            var ellipse = new EllipseF(center, major, minor);
            var equation = ellipse.ParametericEquation;
            // Angle 0..1 maps to 0..pi around the ellipse, so the corners sweep from one side of
            // the centre to the other.
            var xformed = equation.Evaluate((Single)Math.PI * angle);

            // How far the right corner has moved from its rest position. The left corners use the
            // mirrored offset.
            var deltaX = upperR.X - xformed.X;
            var deltaY = upperR.Y - xformed.Y;

            upperL.Offset(+deltaX, +deltaY);
            upperR.Offset(-deltaX, -deltaY);
            // The lower corners take the opposite Y offset, so the top and bottom edges tilt the
            // opposite way.
            lowerL.Offset(+deltaX, -deltaY);
            lowerR.Offset(-deltaX, +deltaY);
        }
    }
}
