using System;
using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.UI.Animation;
using MathNet.Numerics;

namespace Grasshopper.UI.Canvas
{
    /// <summary>
    /// A masking pattern that hints at navigational direction. 
    /// Represents translation dX and dY in a screen-aligned manner,
    /// and dZ (zoom) by scaling the entire mask.
    /// 
    /// A pattern of plus symbols (+) of the same size.
    /// 
    /// As such, the dX, dY and dZ values should not be considered positional,
    /// but instead represent vectors on a continuous flow-field.
    /// </summary>
    sealed class NavigationOverlay
    {

        /// <summary>
        /// _fade animates overlay alpha; _dx, _dy and _dz animate the flow-field pan and zoom
        /// offsets.
        /// </summary>
        Animated<float> _fade, _dx, _dy, _dz;

        int PanDeviation => 30;
        int ZoomDeviation => 20;
        int Spacing => 30;



        public NavigationOverlay(RectangleF frame)
        {
            this.Frame = frame;

            // Starts fully transparent and finished, so the call to Hint below fades in from zero.
            _fade = Animators.Finished(0, Duration.Slow, Motion.Linear);

            this.Hint();
            this.Pan(0, 0);
            this.Zoom(0);
        }

        public RectangleF Frame { get; }

        #region Alpha Animation
        /// <summary>
        /// Begin removing the entire frame.
        /// </summary>
        /// <returns> True when the alpha animation changes, otherwise false. </returns>
        public bool Hide()
        {
            // Value1 is the current target; returning false lets callers skip a redraw when the
            // target is already zero.
            if (_fade.Value1.Equals(0)) { return false; }
            // Adding to the animation retargets it to the given value rather than incrementing it.
            _fade += 0; // Retarget
            return true;
        }

        /// <summary>
        /// Cause the entire frame to become hinted.
        /// </summary>
        /// <returns> True when the alpha animation changes, otherwise false. </returns>
        public bool Hint()
        {
            // Hinted alpha is 0.1, half of the shown alpha of 0.2.
            if (_fade.Value1.Equals(0.1F)) { return false; }
            _fade += 0.1F; // Retarget
            return true;
        }
        /// <summary>
        /// Cause the entire frame to become visible.
        /// </summary>
        /// <returns> True when the alpha animation changes, otherwise false. </returns>
        public bool Show()
        {
            if (_fade.Value1.Equals(0.2F)) { return false; }
            _fade += 0.2F; // Retarget
            return true;
        }
        #endregion

        #region Positional Animation
        /// <summary>
        /// Adjust the lateral pan speed.
        /// </summary>
        public void Pan(float dx, float dy)
        {
            // Converting the drag speed to 
            // an appropriate flow field speeds.

            dx = (float)Maths.Logistic(dx, 2 * this.PanDeviation, 1.0 / (2 * this.PanDeviation), 0.0) - this.PanDeviation;
            // A logistic of height 2·PanDeviation centred on zero, minus PanDeviation, maps any
            // drag speed into (−30, 30); zero speed gives zero and large speeds saturate.
            dy = (float)Maths.Logistic(dy, 2 * this.PanDeviation, 1.0 / (2 * this.PanDeviation), 0.0) - this.PanDeviation;

            // Finished animators jump straight to the new offset instead of easing towards it.
            _dx = Animators.Finished(dx, Duration.Slow, Motion.Linear);
            _dy = Animators.Finished(dy, Duration.Slow, Motion.Linear);
        }

        /// <summary>
        /// Adjust the zoom factor.
        /// </summary>
        public void Zoom(float dz)
        {
            // Same mapping as pan, bounded to (−20, 20) for zoom.
            dz = (float)Maths.Logistic(dz, 2 * this.ZoomDeviation, 1.0 / (2 * this.ZoomDeviation), 0.0) - this.ZoomDeviation;
            _dz = Animators.Finished(dz, Duration.Slow, Motion.Linear);
        }

        /// <summary>
        /// Recentre the positional animation.
        /// </summary>
        public bool Recentre()
        {
            // Retarget will have no effect when this is already the case.
            _dx += 0;
            _dy += 0;
            _dz += 0;
            // Always returns true, even when already centred.
            return true;
        }

        #endregion

        /// <summary>
        /// Has this overlay been fully hidden?
        /// </summary>
        public bool Completed => _fade.Value1 == 0 && _fade.State == State.Finished;

        public void Draw(Context context, Color colour)
        {
            var frame = this.Frame;
            if (frame.IsEmpty) { return; }

            var opacity = context.Animate(_fade);
            // Skips all grid work while fully transparent.
            if (opacity.Equals(0)) { return; }

            var pan_x = context.Animate(_dx);
            var pan_y = context.Animate(_dy);
            var zoom = context.Animate(_dz);

            int ncols = (int)Math.Ceiling(frame.Width / this.Spacing);
            int nrows = (int)Math.Ceiling(frame.Height / this.Spacing);
            // Forcing odd counts puts a plus exactly on the frame centre; a 100 wide frame gives 4
            // columns, raised to 5.
            if (ncols.IsEven()) { ncols += 1; }
            if (nrows.IsEven()) { nrows += 1; }

            // Expend the frame to so that the centers line up.
            frame = RectangleF.FromCenter(frame.Center, new SizeF(
                ncols * this.Spacing,
                nrows * this.Spacing));

            // Translate the frame.
            frame = frame.Move(pan_x, pan_y);

            // Apply the 'zoom'.
            frame = frame.AdjustSides(-(zoom));

            // Alpha is scaled by the animated opacity, so full opacity keeps the colour's own
            // alpha.
            var colour_x = colour.WithA(colour.A * opacity);

            // Only a window of about ten by ten pluses around the centre is drawn, clamped to the
            // grid.
            int x0 = Math.Max(0, (ncols / 2) - 4);
            int x1 = Math.Min((ncols / 2) + 5, ncols);
            int y0 = Math.Max(0, (nrows / 2) - 4);
            int y1 = Math.Min((nrows / 2) + 5, nrows);

            // Bounds are inclusive, so with the clamp x can equal ncols and reach the far edge at
            // fraction 1.
            for (int x = x0; x <= x1; x++)
            {
                for (int y = y0; y <= y1; y++)
                {
                    float fx = x / ((float)ncols);
                    float fy = y / ((float)nrows);

                    this.DrawPlus(context.Graphics, colour_x, frame.PointAt(fx, fy));

                }
            }


        }

        void DrawPlus(Graphics graphics, Color fill, PointF centre)
        {
            // Twelve corners trace a plus 6 pixels across with 1 pixel thick arms, centred on the
            // point.
            graphics.FillPolygon(fill, new[] {
                centre.Move(-3, -0.5F),
                centre.Move(-0.5F, -0.5F),
                centre.Move(-0.5F, -3),
                centre.Move(+0.5F, -3),
                centre.Move(+0.5F, -0.5F),
                centre.Move(+3, -0.5F),
                centre.Move(+3, +0.5F),
                centre.Move(+0.5F, +0.5F),
                centre.Move(+0.5F, +3),
                centre.Move(-0.5F, +3),
                centre.Move(-0.5F, +0.5F),
                centre.Move(-3, +0.5F),
            });
        }
    }
}
