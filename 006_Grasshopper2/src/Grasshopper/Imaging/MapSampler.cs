/*
 * Samples a non-constant NumberMap at integer or fractional coordinates. Every grid read goes
 * through the two Projectors, so indices outside the map are folded back in by the chosen Clip,
 * Tile or Flip rule before the array is indexed. The linear, cubic and hermite interpolators take
 * the floor and ceiling cells around the point and compute fractional offsets from the unprojected
 * indices. Only then do they project and blend. The rectangle integrators return a weighted mean
 * of the covered cells rather than a sum.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.Imaging
{
    // There is some unavoidable code duplication here.
    internal sealed class MapSampler : IMapSampler
    {
        /// <summary>
        /// The array returned by map.Map, indexed first by x and then by y.
        /// </summary>
        private readonly double[][] _map;
        private readonly Projector _projectX;
        private readonly Projector _projectY;

        public MapSampler(NumberMap map, SamplerTiling horizontalTiling, SamplerTiling verticalTiling)
        {
            if (map == null)
                throw new ArgumentNullException(nameof(map));

            if (map.IsConstant)
                throw new ArgumentException("Constant maps are not supported.");

            _map = map.Map;
            _projectX = new Projector(map.Width, horizontalTiling);
            _projectY = new Projector(map.Height, verticalTiling);
        }

        #region index projection

        public int ProjectX(int x)
        {
            return _projectX.Project(x);
        }

        public int ProjectY(int y)
        {
            return _projectY.Project(y);
        }

        public long ProjectX(long x)
        {
            return _projectX.Project(x);
        }

        public long ProjectY(long y)
        {
            return _projectY.Project(y);
        }

        #endregion

        #region interpolators

        /// <summary>
        /// Projecting first lets any integer coordinate be read, including negative ones or ones
        /// past the map edge.
        /// </summary>
        public double ValueAt(int x, int y)
        {
            x = ProjectX(x);
            y = ProjectY(y);
            return _map[x][y];
        }

        public double InterpolateNearest(double x, double y)
        {
            // Halves round away from zero, so 2.5 reads cell 3 and -2.5 reads cell -3 before
            // projection.
            int nx = (int)Math.Round(x, MidpointRounding.AwayFromZero);
            int ny = (int)Math.Round(y, MidpointRounding.AwayFromZero);
            return ValueAt(nx, ny);
        }

        public double InterpolateLinear(double x, double y)
        {
            int minX = (int)Math.Floor(x);
            int maxX = (int)Math.Ceiling(x);
            int minY = (int)Math.Floor(y);
            int maxY = (int)Math.Ceiling(y);

            // Both coordinates are whole numbers, so the point sits exactly on a cell and no
            // blending is needed.
            if (minX == maxX && minY == maxY)
                return ValueAt(minX, minY);

            // The offsets come from the unprojected floor, so they stay in [0,1) even when tiling
            // later maps maxX to a lower index than minX.
            double tx = x - minX;
            double ty = y - minY;

            minX = ProjectX(minX);
            maxX = ProjectX(maxX);
            minY = ProjectY(minY);
            maxY = ProjectY(maxY);

            double fx0y0 = _map[minX][minY];
            double fx1y0 = _map[maxX][minY];
            double fx0y1 = _map[minX][maxY];
            double fx1y1 = _map[maxX][maxY];

            // Blends along x on both rows, then along y. For example, Linear(2, 6, 0.25) gives 2 +
            // 0.25 * 4 = 3.
            double tmp0 = Linear(fx0y0, fx1y0, tx);
            double tmp1 = Linear(fx0y1, fx1y1, tx);

            return Linear(tmp0, tmp1, ty);
        }

        private static double Linear(double x0, double x1, double t)
        {
            return x0 + (t * (x1 - x0));
        }

        /// <summary>
        /// Reads a 4x4 block of cells: one extra neighbour before the floor and one after the
        /// ceiling on each axis.
        /// </summary>
        public double InterpolateCubic(double x, double y)
        {
            int minX = (int)Math.Floor(x);
            int maxX = (int)Math.Ceiling(x);
            int minY = (int)Math.Floor(y);
            int maxY = (int)Math.Ceiling(y);

            if (minX == maxX && minY == maxY)
                return ValueAt(minX, minY);

            double tx = x - minX;
            double ty = y - minY;

            // Neighbours are projected from the unprojected indices, so Tile and Flip map each
            // neighbour on its own.
            int i0 = ProjectX(minX - 1);
            int i3 = ProjectX(maxX + 1);
            int j0 = ProjectY(minY - 1);
            int j3 = ProjectY(maxY + 1);

            minX = ProjectX(minX);
            maxX = ProjectX(maxX);
            minY = ProjectY(minY);
            maxY = ProjectY(maxY);

            // Each of the four rows is interpolated along x first; the four results are then
            // interpolated along y.
            double tmp0 = Cubic(_map[i0][j0], _map[minX][j0], _map[maxX][j0], _map[i3][j0], tx);
            double tmp1 = Cubic(_map[i0][minY], _map[minX][minY], _map[maxX][minY], _map[i3][minY], tx);
            double tmp2 = Cubic(_map[i0][maxY], _map[minX][maxY], _map[maxX][maxY], _map[i3][maxY], tx);
            double tmp3 = Cubic(_map[i0][j3], _map[minX][j3], _map[maxX][j3], _map[i3][j3], tx);

            return Cubic(tmp0, tmp1, tmp2, tmp3, ty);
        }

        /// <summary>
        /// The cubic passes through x1 at t = 0 and x2 at t = 1: with x0..x3 = 0, 1, 3, 4, a = 0, b
        /// = -1 and c = 3, so t = 1 gives -1 + 3 + 1 = 3.
        /// </summary>
        private static double Cubic(double x0, double x1, double x2, double x3, double t)
        {
            // When all four samples are equal, the polynomial would return x0 anyway, so it is
            // skipped.
            if (x0.Equals(x1) && x0.Equals(x2) && x0.Equals(x3))
                return x0;

            double a = x3 - x2 - x0 + x1;
            double b = x0 - x1 - a;
            double c = x2 - x0;
            double d = x1;

            return a * (t * t * t) + b * (t * t) + c * t + d;
        }

        /// <summary>
        /// Uses the same 4x4 neighbourhood and row-then-column order as InterpolateCubic, but with
        /// a different curve.
        /// </summary>
        public double InterpolateHermite(double x, double y)
        {
            int minX = (int)Math.Floor(x);
            int maxX = (int)Math.Ceiling(x);
            int minY = (int)Math.Floor(y);
            int maxY = (int)Math.Ceiling(y);

            if (minX == maxX && minY == maxY)
                return ValueAt(minX, minY);

            double tx = x - minX;
            double ty = y - minY;

            int i0 = ProjectX(minX - 1);
            int i3 = ProjectX(maxX + 1);
            int j0 = ProjectY(minY - 1);
            int j3 = ProjectY(maxY + 1);

            minX = ProjectX(minX);
            maxX = ProjectX(maxX);
            minY = ProjectY(minY);
            maxY = ProjectY(maxY);

            double tmp0 = Hermite(_map[i0][j0], _map[minX][j0], _map[maxX][j0], _map[i3][j0], tx);
            double tmp1 = Hermite(_map[i0][minY], _map[minX][minY], _map[maxX][minY], _map[i3][minY], tx);
            double tmp2 = Hermite(_map[i0][maxY], _map[minX][maxY], _map[maxX][maxY], _map[i3][maxY], tx);
            double tmp3 = Hermite(_map[i0][j3], _map[minX][j3], _map[maxX][j3], _map[i3][j3], tx);

            return Hermite(tmp0, tmp1, tmp2, tmp3, ty);
        }

        /// <summary>
        /// The curve equals x1 at t = 0 and x2 at t = 1, and its slope at t = 0 is b, half the
        /// difference of the outer neighbours x2 and x0.
        /// </summary>
        private static double Hermite(double x0, double x1, double x2, double x3, double t)
        {
            if (x0.Equals(x1) && x0.Equals(x2) && x0.Equals(x3))
                return x0;

            double a = x1;
            double b = 0.5 * (x2 - x0);
            double c = x0 - 2.5 * x1 + 2.0 * x2 - 0.5 * x3;
            double d = 0.5 * (x3 - x0) + 1.5 * (x1 - x2);

            return ((d * t + c) * t + b) * t + a;
        }

        #endregion

        #region integrators

        /// <summary>
        /// Both edges are inclusive, so Left 2, Right 4, Top 0, Bottom 1 averages 3 * 2 = 6 cells.
        /// Swapped edges are reordered first.
        /// </summary>
        public double IntegrateRectangle(Rectangle rectangle)
        {
            int minX = Math.Min(rectangle.Left, rectangle.Right);
            int maxX = Math.Max(rectangle.Left, rectangle.Right);
            int minY = Math.Min(rectangle.Top, rectangle.Bottom);
            int maxY = Math.Max(rectangle.Top, rectangle.Bottom);

            double sum = 0;
            for (int i = minX; i <= maxX; i++)
            {
                int ix = ProjectX(i);

                for (int j = minY; j <= maxY; j++)
                {
                    int jy = ProjectY(j);
                    sum += _map[ix][jy];
                }
            }

            int count = (maxX - minX + 1) * (maxY - minY + 1);
            return sum / count;
        }

        /// <summary>
        /// Cells partly covered by the rectangle count with reduced weight. The result is sum /
        /// sumWeights, so it is a mean, not an area integral.
        /// </summary>
        public double IntegrateRectangle(RectangleF rectangle)
        {
            double minX = Math.Min(rectangle.Left, rectangle.Right);
            double maxX = Math.Max(rectangle.Left, rectangle.Right);
            double minY = Math.Min(rectangle.Top, rectangle.Bottom);
            double maxY = Math.Max(rectangle.Top, rectangle.Bottom);

            // For minX = 1.25 and maxX = 3.5, cells 1 to 4 are visited with x weights 0.75, 1, 1
            // and 0.5.
            int iPre = (int)Math.Floor(minX);
            int iPost = (int)Math.Ceiling(maxX);
            int jPre = (int)Math.Floor(minY);
            int jPost = (int)Math.Ceiling(maxY);

            double sum = 0;
            double sumWeights = 0;
            for (int i = iPre; i <= iPost; i++)
            {
                int ix = ProjectX(i);
                double weightX = WeightFactor(minX, maxX, iPre, iPost, i);
                // Cells with zero weight are skipped before the inner loop, so they add neither
                // value nor weight.
                if (weightX.Equals(0))
                    continue;

                for (int j = jPre; j <= jPost; j++)
                {
                    double weightY = WeightFactor(minY, maxY, jPre, jPost, j);
                    if (weightY.Equals(0))
                        continue;

                    double weight = weightX * weightY;
                    int jy = ProjectY(j);
                    sum += weight * _map[ix][jy];
                    sumWeights += weight;
                }
            }

            return sum / sumWeights;
        }

        /// <summary>
        /// Returns 1 for interior cells. The first cell loses its fraction before region0, the last
        /// loses index1 - region1, and a cell that is both first and last gets both factors
        /// multiplied.
        /// </summary>
        private static double WeightFactor(double region0, double region1, int index0, int index1, int index)
        {
            double weightFactor = 1;

            if (index == index0)
            {
                double factor = region0 - (int)index0;

                if (!factor.Equals(0.0))
                    weightFactor *= 1.0 - factor;
            }

            if (index == index1)
            {
                double factor = (int)index1 - region1;

                if (!factor.Equals(0.0))
                    weightFactor *= 1.0 - factor;
            }

            return weightFactor;
        }

        public double IntegrateCircle(CircleF circle)
        {
            return double.NaN;
        }

        public double IntegrateEllipse(EllipseF ellipse)
        {
            return double.NaN;
        }

        #endregion
    }
}
