/*
 * Samples a `NumberMap` in which every cell holds the same value. Every value, interpolation and
 * integration query returns that one constant whatever the coordinates. Index projection still
 * follows the map's width, height and tiling modes through two `Projector` instances. The
 * constructor rejects null maps and maps that are not constant, so the only state is the captured
 * constant and the two projectors.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.Imaging
{
    internal sealed class ConstantSampler : IMapSampler
    {
        private readonly Double _constant;
        private readonly Projector _projectX;
        private readonly Projector _projectY;

        public ConstantSampler(NumberMap map, SamplerTiling horizontalTiling, SamplerTiling verticalTiling)
        {
            if (map is null)
            {
                throw new ArgumentNullException(nameof(map));
            }

            // This check is the mirror of `MapSampler`, which rejects constant maps, so a caller
            // must choose between the two samplers by testing `IsConstant` first.
            if (!map.IsConstant)
            {
                throw new ArgumentException("Only constant maps are supported.");
            }

            _constant = map.Constant;
            // The projectors are built even though the values ignore coordinates, so `ProjectX`
            // and `ProjectY` give the same indices a `MapSampler` of the same size and tiling
            // would give.
            _projectX = new Projector(map.Width, horizontalTiling);
            _projectY = new Projector(map.Height, verticalTiling);
        }

        public Double ValueAt(Int32 x, Int32 y)
        {
            return _constant;
        }

        public Double InterpolateNearest(Double x, Double y)
        {
            return _constant;
        }

        public Double InterpolateLinear(Double x, Double y)
        {
            return _constant;
        }

        public Double InterpolateCubic(Double x, Double y)
        {
            return _constant;
        }

        public Double InterpolateHermite(Double x, Double y)
        {
            return _constant;
        }

        public Double IntegrateRectangle(Rectangle rectangle)
        {
            return _constant;
        }

        public Double IntegrateRectangle(RectangleF rectangle)
        {
            return _constant;
        }

        public Double IntegrateCircle(Grasshopper2.Eto.Drawing.CircleF circle)
        {
            return _constant;
        }

        public Double IntegrateEllipse(Grasshopper2.Eto.Drawing.EllipseF ellipse)
        {
            return _constant;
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
    }
}
