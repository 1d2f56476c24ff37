/*
 * Answers every sampling query on a constant NumberMap with its single stored value, whatever the
 * coordinates. Only the index projections vary, and they still follow the requested tiling on each
 * axis.
 */
using Eto.Drawing;
using System;

namespace Grasshopper.Imaging
{
    internal sealed class ConstantSampler : IMapSampler
    {
        private readonly double _constant;
        private readonly Projector _projectX;
        private readonly Projector _projectY;

        public ConstantSampler(NumberMap map, SamplerTiling horizontalTiling, SamplerTiling verticalTiling)
        {
            if (map == null)
                throw new ArgumentNullException(nameof(map));

            // A map that is not constant goes to MapSampler instead, so this sampler never has to
            // look up a grid.
            if (!map.IsConstant)
                throw new ArgumentException("Only constant maps are supported.");

            _constant = map.Constant;
            // The projectors keep ProjectX and ProjectY consistent with MapSampler for the same
            // map size and tiling, even though no lookup here uses them.
            _projectX = new Projector(map.Width, horizontalTiling);
            _projectY = new Projector(map.Height, verticalTiling);
        }

        #region interpolators

        public double ValueAt(int x, int y) => _constant;

        public double InterpolateNearest(double x, double y) => _constant;

        public double InterpolateLinear(double x, double y) => _constant;

        public double InterpolateCubic(double x, double y) => _constant;

        public double InterpolateHermite(double x, double y) => _constant;

        /// <summary>
        /// MapSampler's integrators return a mean over the covered cells, and the mean of a
        /// constant field is that constant, so no area needs to be scanned.
        /// </summary>
        public double IntegrateRectangle(Rectangle rectangle) => _constant;

        public double IntegrateRectangle(RectangleF rectangle) => _constant;

        public double IntegrateCircle(CircleF circle) => _constant;

        public double IntegrateEllipse(EllipseF ellipse) => _constant;

        public int ProjectX(int x) => _projectX.Project(x);

        public int ProjectY(int y) => _projectY.Project(y);

        public long ProjectX(long x) => _projectX.Project(x);

        public long ProjectY(long y) => _projectY.Project(y);

        #endregion
    }
}
