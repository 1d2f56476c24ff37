using System;

namespace Eto.Drawing {

    /// <summary>
    /// Represents a section of an <see cref="EllipseF"/>.
    /// </summary>
    public struct EllipticalArcF : IComparable<EllipticalArcF>, IEquatable<EllipticalArcF> {

        /// <summary>
        /// Initialises a new instance of the <see cref="EllipticalArcF"/> structure.
        /// </summary>
        /// <param name="ellipse">The <see cref="Ellipse"/> upon which this arc is based.</param>
        /// <param name="start">Start angle, in degress, from the <see cref="EllipseF.Angle"/>.</param>
        /// <param name="sweep">Sweep angle, in degrees, from the <paramref name="start"/> angle.</param>
        public EllipticalArcF(EllipseF ellipse, float start, float sweep) {
            Ellipse = ellipse;
            Start = start;
            Sweep = sweep;
        }

        public EllipseF Ellipse { get; set; }
        public float Start { get; set; }
        public float Sweep { get; set; }

        /// <summary>
        /// Orders arcs by ellipse first, then by start angle, then by sweep.
        /// </summary>
        public int CompareTo(EllipticalArcF other) {
            int c;
            c = Ellipse.CompareTo(other.Ellipse);
            if (c != 0) {
                return c;
            }

            c = Start.CompareTo(other.Start);
            if (c != 0) {
                return c;
            }

            c = Sweep.CompareTo(other.Sweep);
            if (c != 0) {
                return c;
            }

            return 0;
        }

        /// <summary>
        /// Compares exact float values, so arcs that trace the same curve with different start or
        /// sweep values are not equal.
        /// </summary>
        public bool Equals(EllipticalArcF other) {
            if (!Start.Equals(other.Start)) {
                return false;
            }

            if (!Sweep.Equals(other.Sweep)) {
                return false;
            }

            if (!Ellipse.Equals(other.Ellipse)) {
                return false;
            }

            return true;
        }
    }
}
