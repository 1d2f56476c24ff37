/*
 * Pulls a point particle onto the segment between two line particles, splitting the correction
 * between them.
 */
using System.Collections.Generic;
using System.Linq;
using KangarooSolver;
using Rhino;
using Rhino.Geometry;

namespace ConstraintsUI.KangarooWrapper
{
    internal class ToLine : GoalObject
    {
        /// <summary>
        /// With PIndex left unset, PhysicalSystemWrapper.AddGoal assigns particle indices from
        /// these points.
        /// </summary>
        public ToLine(Point3d pt, Line line, double k)
        {
            PPos = new[] { pt, line.From, line.To };
            Move = Enumerable.Repeat(Vector3d.Zero, 3).ToArray();
            Weighting = new[] { k, k, k };
        }

        public ToLine(int p, int ls, int le, double k)
        {
            PIndex = new int[] { p, ls, le };
            Move = Enumerable.Repeat(Vector3d.Zero, 3).ToArray();
            Weighting = new double[3] { k, k, k };
        }

        public override void Calculate(List<Particle> p)
        {
            var pos = GetCurrentPositions(p);

            Line line = new Line(pos[1], pos[2]);

            double param = line.ClosestParameter(pos[0]);
            // Clamping targets the segment: for a line from (0,0,0) to (2,0,0) and a point at
            // (3,1,0), param 1.5 becomes 1, targeting (2,0,0).
            param = RhinoMath.Clamp(param, 0.0, 1.0);
            Vector3d mv = line.PointAt(param) - pos[0];

            // The point takes half the gap toward the target and both line particles half the gap
            // the other way.
            Move[0] = mv * 0.5;
            Move[1] = mv * -0.5;
            Move[2] = mv * -0.5;
        }
    }
}
