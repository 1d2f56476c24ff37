using Eto.Drawing;
using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using System;

namespace Grasshopper.UI.Grid
{
    /// <summary>
    /// Represents a grid line (major or minor).
    /// </summary>
    class GridLine : IComparable<GridLine>
    {
        /// <summary>
        /// Fade is clipped to [0,2], where 0 is invisible, 1 is a full minor line and 2 is a full
        /// major line.
        /// </summary>
        public GridLine(PowerMultiple value, GridDirection direction, LineF line, float fade)
        {
            Value = value;
            Direction = direction;
            Line = line;
            Fade = fade.Clip(0f, 2f);
        }

        /// <summary>
        /// Gets the direction in which this grid line travels.
        /// </summary>
        public GridDirection Direction { get; }
        /// <summary>
        /// Gets the line segment defining this grid line.
        /// </summary>
        public LineF Line { get; }
        /// <summary>
        /// Gets the value associated with this grid line.
        /// </summary>
        public PowerMultiple Value { get; }
        /// <summary>
        /// Gets the fade factor for this gridline, in the range [0,2].
        /// </summary>
        public float Fade { get; }

        /// <summary>
        /// Splits this gridline into two parts at the specified origin.
        /// The origin point is transferred to the corresponding axis.
        /// </summary>
        /// <param name="origin">The point about which the grid line must be split.</param>
        /// <param name="negative">A gridline representing the negative half of the gridline.</param>
        /// <param name="positive">A gridline representing the positive half of the gridline.</param>
        public void Split(PointF origin, out GridLine negative, out GridLine positive)
        {
            if (Direction == GridDirection.X)
            {
                SplitX(origin, out negative, out positive);
            }
            else
            {
                SplitY(origin, out negative, out positive);
            }
        }

        private void SplitX(PointF origin, out GridLine negative, out GridLine positive)
        {
            // A line that starts at or past the origin is entirely positive and is returned as is,
            // with no new instance.
            if (Line.X0 >= origin.X)
            {
                negative = null;
                positive = this;
                return;
            }
            // A line that ends at or before the origin is entirely negative.
            if (Line.X1 <= origin.X)
            {
                negative = this;
                positive = null;
                return;
            }

            // Only the origin's X is used; its Y is replaced by the line's own Y so both halves
            // stay on the original line.
            origin.Y = Line.Y0;

            negative = new GridLine(Value, Direction, new LineF(Line.Start, origin), Fade);
            positive = new GridLine(Value, Direction, new LineF(origin, Line.End), Fade);
        }

        private void SplitY(PointF origin, out GridLine negative, out GridLine positive)
        {
            // The Y checks are reversed compared with X: a line starting at or above origin.Y
            // (smaller Y) counts as positive, so positive runs upward in screen coordinates.
            if (Line.Y0 <= origin.Y)
            {
                negative = null;
                positive = this;
                return;
            }
            if (Line.Y1 >= origin.Y)
            {
                negative = this;
                positive = null;
                return;
            }

            // Keeps the split point on this vertical line by taking its X.
            origin.X = Line.X0;

            negative = new GridLine(Value, Direction, new LineF(Line.Start, origin), Fade);
            positive = new GridLine(Value, Direction, new LineF(origin, Line.End), Fade);
        }

        #region [interfaces]

        /// <summary>
        /// Zero values sort before every other value, so the axis line comes first; two zero values
        /// compare as equal.
        /// </summary>
        public int CompareTo(GridLine other)
        {
            var a = Value.IsZero;
            var b = other.Value.IsZero;

            if (a)
            {
                return b ? 0 : -1;
            }

            return b ? 1 : Value.CompareTo(other.Value);
        }

        #endregion
    }
}
