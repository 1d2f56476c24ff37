/*
 * Divides the plane into a hexagonal grid and draws edge bands with one shader and cell interiors
 * with another. The constructor converts the requested thickness into pattern units. ColourAt
 * applies the stored -transform, folds each point into a single cell, and tests its distance to
 * the hexagon outline.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Types.Functions.Standard;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class PatternHexagonal : ColourShader
    {
        private readonly Transform2D _transform;
        private readonly ColourShader _fills;
        private readonly ColourShader _edges;
        private readonly float _thickness;

        public PatternHexagonal(ColourShader fills, ColourShader edges, float thickness, float size, Types.Numeric.Angle angle)
            : this(fills, edges, thickness, Transform2D.Scale(size) * Transform2D.Rotate(angle)) { }

        public PatternHexagonal(ColourShader fills, ColourShader edges, float thickness, Transform2D transform)
        {
            // Stores -transform for use on ray coordinates, while the thickness below is measured
            // with transform itself.
            _transform = -transform;
            _fills = fills ?? throw new ArgumentNullException(nameof(fills));
            _edges = edges ?? throw new ArgumentNullException(nameof(edges));

            // Normalize thickness to inital transformation.
            transform.Apply(0d, 0d, out double x0, out double y0);
            transform.Apply(0d, 1d, out double x1, out double y1);
            // lb is the length that transform gives to a unit step along y. Thickness 2 with lb 10
            // gives a half-band of 0.1 pattern units.
            double lb = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));

            if (lb.Equals(0d))
            {
                // A degenerate transform makes the band cover everything, so every ray takes the
                // edge shader.
                _thickness = float.MaxValue;
            }
            else
            {
                _thickness = 0.5f * (float)(thickness / lb);
            }
        }

        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            _transform.Apply(ray.X, ray.Y, out double x, out double y);

            const double Coef = 1.1547;
            x *= Coef;

            // Odd columns are offset by half a cell. For negative columns the remainder is -1,
            // which shifts by -0.5 and gives the same fractional offset.
            y += (Math.Floor(x) % 2d) * 0.5;
            // Folds both coordinates to their distance from the cell centre, in the range 0..0.5,
            // so one test covers all symmetric sides.
            x = Math.Abs(x - Math.Floor(x) - 0.5);
            y = Math.Abs(y - Math.Floor(y) - 0.5);

            // Picks the edge shader when the folded point lies within the half-band of the outline
            // level 1.
            if (Math.Abs(Math.Max(x * 1.5 + y, y * 2d) - 1d) <= _thickness)
                return _edges.ColourAt(ray, stack);

            return _fills.ColourAt(ray, stack);

        }
    }
}
