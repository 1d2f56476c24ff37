/*
 * Accumulates the total signed rotation of recorded points around a pivot without jumping a full
 * turn when the angle wraps past zero. Record turns each point into an angle, and Cumulative sums
 * the steps between consecutive angles.
 */
using Eto.Drawing;
using Grasshopper2.Types.Numeric;
using System;
using System.Collections.Generic;


namespace Grasshopper2.Parameters.Special
{
    public sealed class TurnTracker
    {
        List<PointF> Track { get; } = new List<PointF>();
        List<Angle> Angles { get; } = new List<Angle>();

        public TurnTracker(Angle initial)
        {
            Initial = initial;
        }

        public Angle Initial { get; }
        /// <summary>
        /// With fewer than two recorded angles the loop never runs and the result is zero.
        /// </summary>
        public Angle Cumulative
        {
            get
            {
                var cum = Angle.FromRadians(0);
                for (int i = 1; i < Angles.Count; i++)
                {
                    var a = Angles[i - 1];
                    var b = Angles[i];

                    var reg = b - a;
                    var nlt = b - (a - Angle.FromRadians(2 * Math.PI));
                    var irt = b - (a + Angle.FromRadians(2 * Math.PI));

                    var reg_abs = Math.Abs(reg.Radians);
                    var nlt_abs = Math.Abs(nlt.Radians);
                    var irt_abs = Math.Abs(irt.Radians);

                    // The candidate with the smallest magnitude wins. For a=350° and b=10°, reg is
                    // −340°, nlt is 20° and irt is −700°, so 20° is added.
                    if (reg_abs <= nlt_abs && reg_abs <= irt_abs)
                        cum += reg;
                    else if (nlt_abs <= reg_abs && nlt_abs <= irt_abs)
                        cum += nlt;
                    else
                        cum += irt;
                }

                return cum;
            }
        }

        public void Record(PointF point, PointF pivot)
        {
            // A point on the pivot has no direction, so it is skipped.
            if (point.Equals(pivot)) return;

            var a = Math.Atan2(point.Y - pivot.Y, point.X - pivot.X);
            // Adding a full turn to negative results maps angles into [0, 2π).
            if (a < 0) a += 2 * Math.PI;

            Track.Add(point);
            Angles.Add(Angle.FromRadians(a));
        }
    }
}
