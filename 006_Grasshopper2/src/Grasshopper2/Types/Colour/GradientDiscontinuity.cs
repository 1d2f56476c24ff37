/*
 * Records a parameter where a gradient breaks, with an order clipped into 0..1. Sorting compares
 * parameters only, so two entries at the same parameter compare equal whatever their order.
 */
using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Colour
{
    public struct GradientDiscontinuity : IComparable<GradientDiscontinuity>
    {
        public GradientDiscontinuity(double parameter, int order)
        {
            Parameter = parameter;
            Order = order.Clip(0, 1);
        }

        public double Parameter { get; }
        public int Order { get; }

        public int CompareTo(GradientDiscontinuity other)
        {
            return Parameter.CompareTo(other.Parameter);
        }
    }
}
