using Eto.Drawing;
using System;
using Grasshopper2.Extensions;

namespace Grasshopper2.Parameters.Special
{
    /// <summary>
    /// A value identifying a linear mapping between vertical values and a <see cref="RectangleF"/> rectangular area.
    /// </summary>
    internal readonly struct QuickGraphMapping : IEquatable<QuickGraphMapping>
    {
        private readonly float _x0;
        private readonly float _y0;
        private readonly float _yMap;

        private readonly int _hash;
        public QuickGraphMapping(double lowerY, double upperY, int highestIndex, RectangleF frame)
        {
            LowerY = lowerY;
            UpperY = upperY;
            Frame = frame.MakeIncreasing();
            // Horizontal scale, e.g. a width of 200 and highest index 50 gives 4 pixels per index.
            PixelsPerValue = Frame.Width / highestIndex;
            ValuesPerPixel = highestIndex / Frame.Width;
            // The vertical scale is negative because screen y grows downward, so higher values are
            // drawn higher up.
            _yMap = -Frame.Height / (float)(upperY - lowerY);
            _hash = 151 * Frame.X.GetHashCode()
                ^ 157 * Frame.Y.GetHashCode()
                ^ 193 * Frame.Width.GetHashCode()
                ^ 223 * Frame.Height.GetHashCode()
                ^ 311 * lowerY.GetHashCode()
                ^ 607 * upperY.GetHashCode()
                ^ 881 * highestIndex;

            _x0 = Frame.Left;
            // Shifts the origin so lowerY sits on the frame bottom and upperY on the frame top.
            _y0 = Frame.Bottom - (float)lowerY * _yMap;
        }

        /// <summary>
        /// Equality compares only the hash, so two different mappings that share a hash count as
        /// equal.
        /// </summary>
        public static bool operator ==(QuickGraphMapping a, QuickGraphMapping b) => a._hash == b._hash;
        public static bool operator !=(QuickGraphMapping a, QuickGraphMapping b) => a._hash != b._hash;
        public override int GetHashCode() => _hash;
        public override bool Equals(object obj)
        {
            if (obj is QuickGraphMapping that)
                return Equals(that);
            return false;
        }

        public bool Equals(QuickGraphMapping other)
        {
            return this == other;
        }

        /// <summary>
        /// Gets the pixel <see cref="RectangleF"/> where the graph should appear.
        /// </summary>
        public RectangleF Frame { get; }

        /// <summary>
        /// Gets how many horizontal pixels a single graph index unit will span.
        /// </summary>
        public float PixelsPerValue { get; }
        /// <summary>
        /// Gets how many graph index units a single horizontal pixel will span.
        /// </summary>
        public float ValuesPerPixel { get; }

        /// <summary>
        /// Gets the inclusive lower bound of the values to graph.
        /// </summary>
        public double LowerY { get; }
        /// <summary>
        /// Gets the inclusive upper bound of the values to graph.
        /// </summary>
        public double UpperY { get; }

        /// <summary>
        /// Maps the index and value onto the area for graphing.
        /// </summary>
        /// <param name="index">Horizontal axis.</param>
        /// <param name="value">Vertical axis.</param>
        public PointF Map(int index, double value)
        {
            float x = _x0 + index * PixelsPerValue;
            float y = _y0 + (float)(value * _yMap);
            return new PointF(x, y);
        }
    }
}
