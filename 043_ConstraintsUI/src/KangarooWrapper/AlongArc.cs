/*
 * Pulls a point particle toward a fixed fraction of the way along an arc defined by three other
 * particles. It also pushes the arc particles toward the point by half the gap.
 */
using System.Collections.Generic;
using KangarooSolver;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace ConstraintsUI.KangarooWrapper
{
    internal class AlongArc : ArcGoal
    {
        private double t = RhinoMath.UnsetValue;

        public AlongArc(int point, int arcStart, int arcCenter, int arcEnd, Plane plane, double t, double k)
            : base(plane)
        {
            PIndex = new int[] { point, arcStart, arcCenter, arcEnd };
            Move = new Vector3d[4];
            Weighting = new double[4] { k, k, k, k };
            this.t = t;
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

            // t is a fraction of the arc's angle span: with an angle domain of 0 to π, t = 0.5
            // gives param π/2, the arc's midpoint.
            double param = arc.AngleDomain.ParameterAt(t);

            var onArc = arc.PointAt(param);

            var mv = pos[0] - onArc;

            Move[0] = -0.5 * mv;
            Move[1] = 0.5 * mv;
            Move[2] = 0.5 * mv;
            Move[3] = 0.5 * mv;
        }
    }
}
