/*
 * Pulls a point particle onto the nearest point of an arc defined by three other particles,
 * splitting the correction between the point and the arc particles.
 */
using System.Collections.Generic;
using KangarooSolver;
using Rhino;
using Rhino.Geometry;

namespace ConstraintsUI.KangarooWrapper
{
    internal class OnArc : ArcGoal
    {
        public OnArc(int point, int arcStart, int arcCenter, int arcEnd, Plane plane, double k)
            : base(plane)
        {
            PIndex = new int[] { point, arcStart, arcCenter, arcEnd };
            Move = new Vector3d[4];
            Weighting = new double[4] { k, k, k, k };
        }

        public override void Calculate(List<Particle> p)
        {
            var pos = GetCurrentPositions(p);

            Arc arc = GetArc(pos[1], pos[2], pos[3]);

            if (!arc.IsValid)
            {
                Move[0] = Move[1] = Move[2] = Move[3] = Vector3d.Zero;
                return;
            }

            double param = arc.ClosestParameter(pos[0]);

            // An unset parameter from the closest-point query leaves every move at zero, as an
            // invalid arc does.
            if (param == RhinoMath.UnsetValue)
            {
                Move[0] = Move[1] = Move[2] = Move[3] = Vector3d.Zero;
                return;
            }

            var closest = arc.PointAt(param);

            var mv = pos[0] - closest;

            // Half the gap goes to the point, toward the arc; each arc particle takes half the gap
            // toward the point.
            Move[0] = -0.5 * mv;
            Move[1] = 0.5 * mv;
            Move[2] = 0.5 * mv;
            Move[3] = 0.5 * mv;
        }
    }
}
