/*
 * Draws grid lines over a background shader by tinting its colour. Each ray is mapped into grid
 * space by the negated transform; wherever it lies close to an integer coordinate the background
 * colour is multiplied by a line colour. Every _frequency-th line is drawn wider, and the lines
 * through zero use the axis colours.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Colour;
using Grasshopper.Types.Numeric;
using Eto.Drawing;
using System;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class GridShader : ColourShader
    {
        private readonly Transform2D _transform;
        private readonly ColourShader _background;
        private readonly Color _lines;
        private readonly Color _xaxis;
        private readonly Color _yaxis;
        private readonly int _frequency;

        /// <inheritdoc />
        /// <param name="transform">Transform to use on the grid's UV coordinates.</param>
        /// <param name="background">Background shader.</param>
        /// <param name="lines">Line colour.</param>
        /// <param name="frequency">Line frequency.</param>
        public GridShader(Transform2D transform, ColourShader background, Color lines, int frequency)
            : this(transform, background, lines, lines, lines, frequency)
        {
        }

        /// <inheritdoc />
        /// <param name="transform">Transform to use on the grid's UV coordinates.</param>
        /// <param name="background">Background shader.</param>
        /// <param name="lines">Line colour.</param>
        /// <param name="xAxis">x-axis colour.</param>
        /// <param name="yAxis">y-axis colour.</param>
        /// <param name="frequency">Line frequency.</param>
        public GridShader(Transform2D transform, ColourShader background, Color lines, Color xAxis, Color yAxis, int frequency)
        {
            _transform = -transform;
            _background = background;
            _lines = lines;
            _xaxis = xAxis;
            _yaxis = yAxis;
            // Negative frequencies are clipped to 0.
            _frequency = frequency.Clip(0, int.MaxValue);
        }

        /// <inheritdoc />
        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            _transform.Apply(ray.X, ray.Y, out double tx, out double ty);
            var tray = new Ray(tx, ty, ray.Index);
            // Rounding snaps to the nearest grid line with halves away from zero (2.5 goes to 3,
            // -2.5 to -3), so xd and yd are distances of at most 0.5.
            int xr = (int)Math.Round(tray.X, MidpointRounding.AwayFromZero);
            int yr = (int)Math.Round(tray.Y, MidpointRounding.AwayFromZero);
            double xd = Math.Abs(xr - tray.X);
            double yd = Math.Abs(yr - tray.Y);
            // Lines whose index is a multiple of _frequency get half-width 0.05 instead of 0.03.
            // Example: frequency 5 and tray.X 10.04 round to 10, which wraps to 0, and 0.04 < 0.05
            // marks a line; at 11.04 the 0.03 limit excludes it.
            bool xm = (Maths.Wrap(xr, 0, _frequency) == 0);
            bool ym = (Maths.Wrap(yr, 0, _frequency) == 0);
            bool isx = xm ? xd < 0.05f : xd < 0.03f;
            bool isy = ym ? yd < 0.05f : yd < 0.03f;
            Color colour = _background.ColourAt(ray, stack);
            if (isx) {
                // The vertical line at x = 0 is the y-axis, so it uses _yaxis; the horizontal line
                // at y = 0 likewise uses _xaxis. Where two lines cross, the colour is multiplied
                // twice.
                if (xr == 0) {
                    colour = colour.Multiply(_yaxis);
                }
                else {
                    colour = colour.Multiply(_lines);
                }
            }
            if (isy) {
                if (yr == 0) {
                    colour = colour.Multiply(_xaxis);
                }
                else {
                    colour = colour.Multiply(_lines);
                }
            }
            return colour;
        }
    }
}
