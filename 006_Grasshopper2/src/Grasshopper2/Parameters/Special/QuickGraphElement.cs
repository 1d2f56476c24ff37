/*
 * Holds one run of consecutive values, starting at a given index, and draws it as a polyline. The
 * constructor records where the smallest and largest values sit. Draw maps every value to pixels
 * through a QuickGraphMapping and caches the reduced point track until a mapping that compares
 * unequal arrives. It then marks interior extremes with a minus or plus badge.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using System;
using Grasshopper2.UI;

namespace Grasshopper2.Parameters.Special
{
    /// <summary>
    /// Represents a single element in a single <see cref="QuickGraphSequence"/>.
    /// Its values are mapped into pixel space by a <see cref="QuickGraphMapping"/>.
    /// </summary>
    internal sealed class QuickGraphElement
    {
        /// <summary>
        /// Values in index order; _values[i] belongs to index FirstIndex + i.
        /// </summary>
        private readonly double[] _values;
        /// <summary>
        /// The mapped and reduced points, together with the mapping they were computed with.
        /// </summary>
        private PointF[] _cachedTrack;
        private QuickGraphMapping _cachedMapping;
        public QuickGraphElement(int index, double[] values)
        {
            if (values.IsNullOrEmpty()) throw new ArgumentNullException(nameof(values));
            _values = values;
            FirstIndex = index;
            // For example, index 3 with five values covers indices 3 to 7.
            LastIndex = index + _values.Length - 1;
            MinimumIndex = index;
            MaximumIndex = index;

            if (values.Length == 0) return;
            var minimum = values[0];
            var maximum = values[0];
            // Strict comparisons keep the first occurrence on ties. Both extremes start at the
            // first value, so the else-if cannot miss one.
            for(int i = 1; i < values.Length; i++)
            {
                if (values[i] < minimum)
                {
                    minimum = values[i];
                    MinimumIndex = index + i;
                }
                else if (values[i] > maximum)
                {
                    maximum = values[i];
                    MaximumIndex = index + i;
                }
            }
        }

        private int FirstIndex { get; }
        private int LastIndex { get; }
        private int MinimumIndex { get; }
        private int MaximumIndex { get; }
        /// <summary>
        /// Indices are turned into array offsets by subtracting FirstIndex.
        /// </summary>
        public double MinimumValue => _values[MinimumIndex - FirstIndex];
        public double MaximumValue => _values[MaximumIndex - FirstIndex];

        public void Draw(Context context, global::Eto.Drawing.Pen edge, QuickGraphMapping mapping)
        {
            // The first draw allocates the track and seeds the cached mapping with a default
            // value, so a real mapping will normally compare unequal below.
            if (_cachedTrack == null)
            {
                _cachedMapping = new QuickGraphMapping();
                _cachedTrack = new PointF[_values.Length];
            }

            // Mapping equality compares hashes, so the track is recomputed only when the frame,
            // value range or highest index changes the hash.
            if(mapping != _cachedMapping)
            {
                _cachedMapping = mapping;
                PointF[] cache = _cachedTrack;
                if(cache.Length != _values.Length)
                {
                    Array.Resize(ref cache, _values.Length);
                    cache = new PointF[_values.Length];
                }
                for (int i = 0; i < _values.Length; i++)
                {
                    cache[i] = mapping.Map(FirstIndex + i, _values[i]);
                }
                // The mapped points go through ReduceByEpsilon with 0.25 before caching; the
                // one-point case below covers a track that reduced to a single point.
                _cachedTrack = cache.ReduceByEpsilon(0.25f);// Total elements should always be at least 1 now.
            }

            // A one-point track is drawn as a circle whose radius is twice the pen width.
            if(_cachedTrack.Length == 1)// Draw just a MARKER because it's the only pixel to set.
            {
                context.Graphics.DrawCircle(edge, new CircleF(_cachedTrack[0], edge.Thickness * 2));
                return;
            }

            context.Graphics.DrawLines(edge, _cachedTrack);

            float unit = edge.Thickness;
            var colour = Colors.White;
            // Badge strokes use a contrast of the pen's solid colour, or white for any other
            // brush.
            if (edge.Brush is SolidBrush brush)
            {
                colour = brush.Color.Contrast(0.8f);
            }

            // The minimum is badged only when it is not the first value, and the maximum only when
            // it is not the last. Both are mapped directly rather than taken from the reduced
            // track.
            if (MinimumIndex > FirstIndex)
            {
                var point = mapping.Map(MinimumIndex, _values[MinimumIndex - FirstIndex]);
                context.Graphics.FillCircle(edge.Brush, new CircleF(point, 2 * unit));

                using (var pen = new global::Eto.Drawing.Pen(colour, unit))
                {
                    // A horizontal stroke 1.4 pen widths long forms a minus sign.
                    context.Graphics.DrawLine(pen, point.Move(-0.7f * unit, 0), point.Move(0.7f * unit, 0));
                }
            }

            if (MaximumIndex < LastIndex)
            {
                var point = mapping.Map(MaximumIndex, _values[MaximumIndex - FirstIndex]);
                context.Graphics.FillCircle(edge.Brush, new CircleF(point, 2 * unit));
                using (var pen = new global::Eto.Drawing.Pen(colour, unit))
                {
                    context.Graphics.DrawLine(pen, point.Move(-0.7f * unit, 0), point.Move(0.7f * unit, 0));
                    // A vertical stroke added to the horizontal one makes a plus sign for the
                    // maximum.
                    context.Graphics.DrawLine(pen, point.Move(0, -0.7f * unit), point.Move(0, 0.7f * unit));
                }
            }
        }
    }
}
