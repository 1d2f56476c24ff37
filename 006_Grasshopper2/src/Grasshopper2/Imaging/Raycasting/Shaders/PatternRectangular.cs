/*
 * Draws a grid of lines at integer coordinates in pattern space, with one shader for lines and
 * another for cell interiors. The constructor measures how far transform moves unit steps along x
 * and along y. It then divides the requested thickness by each length, so both axes get their own
 * half-band in pattern units. ColourAt applies the stored -transform to the ray and measures the
 * distance to the nearest integer on each axis. If either distance falls inside its half-band, it
 * uses the edge shader.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Types.Functions.Standard;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class PatternRectangular : ColourShader
    {
        private readonly Transform2D _transform;
        private readonly ColourShader _fills;
        private readonly ColourShader _edges;
        private readonly float _thicknessX;
        private readonly float _thicknessY;

        public PatternRectangular(ColourShader fills, ColourShader edges, float thickness, float size, Types.Numeric.Angle angle)
            : this(fills, edges, thickness, Transform2D.Scale(size) * Transform2D.Rotate(angle)) { }

        public PatternRectangular(ColourShader fills, ColourShader edges, float thickness, Transform2D transform)
        {
            _transform = -transform;
            _fills = fills ?? throw new ArgumentNullException(nameof(fills));
            _edges = edges ?? throw new ArgumentNullException(nameof(edges));

            // Normalize thickness to inital transformation.
            transform.Apply(0d, 0d, out double x0, out double y0);
            transform.Apply(1d, 0d, out double x1, out double y1);
            transform.Apply(0d, 1d, out double x2, out double y2);
            // Thickness 2 with lbx 10 gives a half-band of 0.1, so a vertical line covers points
            // within 0.1 of an integer x.
            double lbx = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
            double lby = Math.Sqrt((x2 - x0) * (x2 - x0) + (y2 - y0) * (y2 - y0));

            // A zero-length axis makes that axis's band cover everything, so every ray takes the
            // edge shader.
            if (lbx.Equals(0d))
            {
                _thicknessX = float.MaxValue;
            }
            else
            {
                _thicknessX = 0.5f * (float)(thickness / lbx);
            }

            if (lby.Equals(0d))
            {
                _thicknessY = float.MaxValue;
            }
            else
            {
                _thicknessY = 0.5f * (float)(thickness / lby);
            }
        }

        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            _transform.Apply(ray.X, ray.Y, out double x, out double y);

            // The rounding mode only matters at .5, where the distance is 0.5 either way.
            double rx = Math.Round(x, MidpointRounding.AwayFromZero);
            double ry = Math.Round(y, MidpointRounding.AwayFromZero);

            double d0 = Math.Abs(rx - x);
            double d1 = Math.Abs(ry - y);

            // Lines on either axis count, so crossings are drawn as edges too.
            if (d0 <= _thicknessX || d1 <= _thicknessY)
            {
                return _edges.ColourAt(ray, stack);
            }

            return _fills.ColourAt(ray, stack);

        }
    }
}
