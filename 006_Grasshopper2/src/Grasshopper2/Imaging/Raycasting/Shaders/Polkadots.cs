/*
 * Draws dots arranged in staggered rows, using colour0 inside each dot and colour1 elsewhere.
 * Coordinates are rotated and scaled down by size. Each point is then reduced to a local cell
 * position, and its distance to the cell centre is compared with the threshold.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class Polkadots : ColourShader
    {
        private readonly ColourShader _colour0;
        private readonly ColourShader _colour1;
        private readonly float _threshold;
        private readonly Transform2D _transform;

        public Polkadots(ColourShader colour0, ColourShader colour1, int size, float threshold = 0.7f, Types.Numeric.Angle angle = default)
        {
            var tf = Transform2D.Chain(new[]{Transform2D.Rotate(angle), Transform2D.Scale(1d / size, 1d / size)});
            _transform = tf;
            _colour0 = colour0;
            _colour1 = colour1;
            // The threshold is clamped by the Clip extension and then scaled by 0.85. Since the
            // local coordinates span -1..1, the default 0.7 becomes a radius of 0.595.
            _threshold = threshold.Clip() * 0.85f;
        }

        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            _transform.Apply(ray.X, ray.Y, out double x, out double y);

            // Rows are stretched by this factor here, and the factor is reapplied to y after local
            // coordinates are taken, so the dot stays round.
            y /= 0.866;

            x -= 0.5;
            y -= 0.5;

            // Shifts x by half a cell per row index, which staggers neighbouring rows.
            double bend = Math.Ceiling(y);
            x += 0.5 * bend;

            double rx = x - (int)x;
            double ry = y - (int)y;

            // Rescales the fractional parts from 0..1 to -1..1 around the cell centre.
            x = 2d * rx - 1d;
            y = 2d * ry - 1d;

            y *= 0.866;

            Color c;
            if (Math.Sqrt(x * x + y * y) < _threshold)
                c = _colour0.ColourAt(ray, stack);
            else
                c = _colour1.ColourAt(ray, stack);

            return c;
        }
    }
}
