using Eto.Drawing;

namespace Grasshopper2.Eto.Forms
{
    /// <summary>
    /// Movement along a trajectory.
    /// </summary>
    public class TrackF
    {
        public TrackF(PointF origin, PointF destination)
        {
            Origin = origin;
            Destination = destination;
        }

        /// <summary>
        /// The origin of the translation.
        /// </summary>
        public PointF Origin { get; }

        /// <summary>
        /// The destination at which the translation terminates.
        /// </summary>
        public PointF Destination { get; }

        /// <summary>
        /// Pixel translation in the horizontal direction.
        /// </summary>
        public float ΔX => Destination.X - Origin.X;

        /// <summary>
        /// Pixel translation in the vertical direction.
        /// </summary>
        public float ΔY => Destination.Y - Origin.Y;
    }
}
