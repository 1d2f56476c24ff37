/*
 * Records a pointer drag as a start point and an end point; ΔX and ΔY give the end minus the
 * start.
 */
using Eto.Drawing;

namespace Eto.Forms
{
    public class TrackF
    {
        public TrackF(PointF origin, PointF destination)
        {
            Origin = origin;
            Destination = destination;
        }

        public PointF Origin { get; }
        public PointF Destination { get; }

        public float ΔX => Destination.X - Origin.X;
        public float ΔY => Destination.Y - Origin.Y;
    }
}
