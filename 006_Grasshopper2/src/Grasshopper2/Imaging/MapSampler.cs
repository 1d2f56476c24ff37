/*
 * Samples a non-constant `NumberMap` held as a jagged array indexed `[x][y]`, turning integer or
 * fractional coordinates into values. Each read first passes through the horizontal or vertical
 * `Projector`, so indices outside the map are clipped, tiled or mirrored according to the chosen
 * tiling. Interpolation comes as nearest, bilinear, bicubic and Catmull-Rom Hermite, each built
 * from a one-dimensional helper applied along x for several rows and then once along y. Rectangle
 * integration returns an average over cells, and the fractional overload weights partly covered
 * edge cells.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.Imaging
{
    internal sealed class MapSampler : IMapSampler
    {
        /// <summary>
        /// The first index is x and is bounded by `map.Width` through `_projectX`; the second is y,
        /// bounded by `map.Height`.
        /// </summary>
        private readonly Double[][] _map;
        private readonly Projector _projectX;
        private readonly Projector _projectY;

        public MapSampler(NumberMap map, SamplerTiling horizontalTiling, SamplerTiling verticalTiling)
        {
            if (map is null)
            {
                throw new ArgumentNullException(nameof(map));
            }

            if (map.IsConstant)
            {
                throw new ArgumentException("Constant maps are not supported.");
            }

            _map = map.Map;
            _projectX = new Projector(map.Width, horizontalTiling);
            _projectY = new Projector(map.Height, verticalTiling);
        }

        public Int32 ProjectX(Int32 x)
        {
            return _projectX.Project(x);
        }

        public Int32 ProjectY(Int32 y)
        {
            return _projectY.Project(y);
        }

        public Int64 ProjectX(Int64 x)
        {
            return _projectX.Project(x);
        }

        public Int64 ProjectY(Int64 y)
        {
            return _projectY.Project(y);
        }

        public Double ValueAt(Int32 x, Int32 y)
        {
            x = ProjectX(x);
            y = ProjectY(y);
            // Projecting both coordinates lets any `Int32` reach a valid cell; the other methods
            // project their own indices and then read `_map` directly.
            return _map[x][y];
        }

        public Double InterpolateNearest(Double x, Double y)
        {
            // `AwayFromZero` sends 2.5 to 3 and -2.5 to -3, instead of the default rounding to
            // even, which would give 2.
            Int32 x0 = (Int32)Math.Round(x, MidpointRounding.AwayFromZero);
            Int32 y0 = (Int32)Math.Round(y, MidpointRounding.AwayFromZero);

            return ValueAt(x0, y0);
        }

        public Double InterpolateLinear(Double x, Double y)
        {
            Int32 x0 = (Int32)Math.Floor(x);
            Int32 x1 = (Int32)Math.Ceiling(x);
            Int32 y0 = (Int32)Math.Floor(y);
            Int32 y1 = (Int32)Math.Ceiling(y);

            // When both coordinates are whole numbers, floor equals ceiling and one lookup is
            // enough. When only one axis is whole, its fraction is 0 and the blend on that axis
            // returns its lower sample.
            if (x0 == x1 && y0 == y1)
            {
                return ValueAt(x0, y0);
            }

            // Fractions are taken before projection: for x = 3.25, `x0` is 3, `x1` is 4 and `xt`
            // is 0.25. Tiling a width of 4 would later turn `x1` into 0, which would make `x - x1`
            // meaningless.
            Double xt = x - x0;
            Double yt = y - y0;

            x0 = ProjectX(x0);
            x1 = ProjectX(x1);
            y0 = ProjectY(y0);
            y1 = ProjectY(y1);

            Double z00 = _map[x0][y0];
            Double z10 = _map[x1][y0];
            Double z01 = _map[x0][y1];
            Double z11 = _map[x1][y1];
            // Blends along x on both rows, then along y: with z00 = 0, z10 = 4 and xt = 0.25, z0 =
            // 0 + 0.25 * 4 = 1.
            Double z0 = Linear(z00, z10, xt);
            Double z1 = Linear(z01, z11, xt);

            return Linear(z0, z1, yt);
        }

        private static Double Linear(Double x0, Double x1, Double t)
        {
            return x0 + t * (x1 - x0);
        }

        public Double InterpolateCubic(Double x, Double y)
        {
            Int32 x0 = (Int32)Math.Floor(x);
            Int32 x1 = (Int32)Math.Ceiling(x);
            Int32 y0 = (Int32)Math.Floor(y);
            Int32 y1 = (Int32)Math.Ceiling(y);

            if (x0 == x1 && y0 == y1)
            {
                return ValueAt(x0, y0);
            }

            Double xt = x - x0;
            Double yt = y - y0;

            // The outer neighbours are taken from the inner indices before they are projected, so
            // Tile and Flip map each neighbour on its own.
            Int32 x_1 = ProjectX(x0 - 1);
            // The four indices per axis are `x0 - 1`, `x0`, `x1` and `x1 + 1`, where `x1` is `x0 +
            // 1` for a fractional coordinate. A whole-number coordinate on one axis makes `x0 ==
            // x1`, so the stencil repeats its middle cell there.
            Int32 x2 = ProjectX(x1 + 1);
            Int32 y_1 = ProjectY(y0 - 1);
            Int32 y2 = ProjectY(y1 + 1);

            x0 = ProjectX(x0);
            x1 = ProjectX(x1);
            y0 = ProjectY(y0);
            y1 = ProjectY(y1);

            Double z0 = Cubic(_map[x_1][y_1], _map[x0][y_1], _map[x1][y_1], _map[x2][y_1], xt);
            Double z1 = Cubic(_map[x_1][y0], _map[x0][y0], _map[x1][y0], _map[x2][y0], xt);
            Double z2 = Cubic(_map[x_1][y1], _map[x0][y1], _map[x1][y1], _map[x2][y1], xt);
            Double z3 = Cubic(_map[x_1][y2], _map[x0][y2], _map[x1][y2], _map[x2][y2], xt);

            return Cubic(z0, z1, z2, z3, yt);
        }

        /// <summary>
        /// The curve passes through `x1` at t = 0 and through `x2` at t = 1, because a + b + c + d
        /// reduces to `x2`. For 0, 0, 1, 1 at t = 0.5: a = 0, b = 0, c = 1, d = 0, so the result is
        /// 0.5. Four equal inputs return early.
        /// </summary>
        private static Double Cubic(Double x0, Double x1, Double x2, Double x3, Double t)
        {
            if (x0.Equals(x1) && x0.Equals(x2) && x0.Equals(x3))
            {
                return x0;
            }

            Double a = x3 - x2 - x0 + x1;
            Double b = x0 - x1 - a;
            Double c = x2 - x0;
            Double d = x1;

            return a * (t * t * t) + b * (t * t) + c * t + d;
        }

        public Double InterpolateHermite(Double x, Double y)
        {
            Int32 x0 = (Int32)Math.Floor(x);
            Int32 x1 = (Int32)Math.Ceiling(x);
            Int32 y0 = (Int32)Math.Floor(y);
            Int32 y1 = (Int32)Math.Ceiling(y);

            if (x0 == x1 && y0 == y1)
            {
                return ValueAt(x0, y0);
            }

            Double xt = x - x0;
            Double yt = y - y0;

            // Uses the same neighbour layout and projection order as `InterpolateCubic`, with only
            // the one-dimensional kernel swapped.
            Int32 x_1 = ProjectX(x0 - 1);
            Int32 x2 = ProjectX(x1 + 1);
            Int32 y_1 = ProjectY(y0 - 1);
            Int32 y2 = ProjectY(y1 + 1);

            x0 = ProjectX(x0);
            x1 = ProjectX(x1);
            y0 = ProjectY(y0);
            y1 = ProjectY(y1);

            Double z0 = Hermite(_map[x_1][y_1], _map[x0][y_1], _map[x1][y_1], _map[x2][y_1], xt);
            Double z1 = Hermite(_map[x_1][y0], _map[x0][y0], _map[x1][y0], _map[x2][y0], xt);
            Double z2 = Hermite(_map[x_1][y1], _map[x0][y1], _map[x1][y1], _map[x2][y1], xt);
            Double z3 = Hermite(_map[x_1][y2], _map[x0][y2], _map[x1][y2], _map[x2][y2], xt);

            return Hermite(z0, z1, z2, z3, yt);
        }

        /// <summary>
        /// Catmull-Rom form with tangent 0.5 * (x2 - x0), evaluated by Horner's rule. For 0, 0, 1,
        /// 1 at t = 0.5: c0 = 0, c1 = 0.5, c2 = 1.5, c3 = -1, giving ((-0.5 + 1.5) * 0.5 + 0.5) *
        /// 0.5 = 0.5.
        /// </summary>
        private static Double Hermite(Double x0, Double x1, Double x2, Double x3, Double t)
        {
            if (x0.Equals(x1) && x0.Equals(x2) && x0.Equals(x3))
            {
                return x0;
            }

            Double c0 = x1;
            Double c1 = 0.5 * (x2 - x0);
            Double c2 = x0 - 2.5 * x1 + 2 * x2 - 0.5 * x3;
            Double c3 = 0.5 * (x3 - x0) + 1.5 * (x1 - x2);

            return ((c3 * t + c2) * t + c1) * t + c0;
        }

        public Double IntegrateRectangle(Rectangle rectangle)
        {
            // The corners are sorted, so a rectangle with swapped edges gives the same result.
            // Both edge values are included in the loops, so left 2 and right 4 cover three
            // columns.
            Int32 left = Math.Min(rectangle.Left, rectangle.Right);
            Int32 right = Math.Max(rectangle.Left, rectangle.Right);
            Int32 bottom = Math.Min(rectangle.Top, rectangle.Bottom);
            Int32 top = Math.Max(rectangle.Top, rectangle.Bottom);
            Double sum = 0.0;

            for (Int32 i = left; i <= right; i++)
            {
                // Out-of-range cells are projected rather than skipped, so with `Clip` an edge
                // cell is counted once for each index past the edge, and with `Tile` a rectangle
                // wider than the map counts cells more than once.
                Int32 x = ProjectX(i);
                for (Int32 j = bottom; j <= top; j++)
                {
                    Int32 y = ProjectY(j);
                    sum += _map[x][y];
                }
            }

            // Divides by the number of cells visited, so the result is a mean, not a sum.
            Int32 count = (right - left + 1) * (top - bottom + 1);
            return sum / count;
        }

        public Double IntegrateRectangle(RectangleF rectangle)
        {
            Double left = Math.Min(rectangle.Left, rectangle.Right);
            Double right = Math.Max(rectangle.Left, rectangle.Right);
            Double bottom = Math.Min(rectangle.Top, rectangle.Bottom);
            Double top = Math.Max(rectangle.Top, rectangle.Bottom);
            Double sum = 0.0;
            Double weightSum = 0.0;

            // Floor and ceiling widen the range to whole cells, and `WeightFactor` then reduces
            // the weight of the two end cells on each axis.
            Int32 x0 = (Int32)Math.Floor(left);
            Int32 x1 = (Int32)Math.Ceiling(right);
            Int32 y0 = (Int32)Math.Floor(bottom);
            Int32 y1 = (Int32)Math.Ceiling(top);

            for (Int32 i = x0; i <= x1; i++)
            {
                Int32 x = ProjectX(i);
                // The weight depends on the unprojected index `i`, because coverage belongs to the
                // rectangle, not to the cell the index wraps onto.
                Double wx = WeightFactor(left, right, x0, x1, i);

                if (wx.Equals(0.0))
                {
                    continue;
                }

                for (Int32 j = y0; j <= y1; j++)
                {
                    Double wy = WeightFactor(bottom, top, y0, y1, j);

                    if (wy.Equals(0.0))
                    {
                        continue;
                    }

                    Double w = wx * wy;
                    Int32 y = ProjectY(j);

                    sum += w * _map[x][y];
                    weightSum += w;
                }
            }

            return sum / weightSum;
        }

        //Weight for cropped sample boundaries
        private static Double WeightFactor(Double region0, Double region1, Int32 index0, Int32 index1, Int32 index)
        {
            Double weight = 1.0;

            if (index == index0)
            {
                Double wx0 = region0 - (Double)index0;

                if (!wx0.Equals(0.0))
                {
                    weight *= 1.0 - wx0;
                }
            }

            if (index == index1)
            {
                Double wx1 = (Double)index1 - region1;

                if (!wx1.Equals(0.0))
                {
                    weight *= 1.0 - wx1;
                }
            }

            return weight;
        }

        public Double IntegrateCircle(Grasshopper2.Eto.Drawing.CircleF circle)
        {
            return Double.NaN;
        }

        public Double IntegrateEllipse(Grasshopper2.Eto.Drawing.EllipseF ellipse)
        {
            return Double.NaN;
        }
    }
}
