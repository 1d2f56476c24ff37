/*
 * Base for solver goals whose particles give an arc by start, center and end, keeping the plane
 * that orients it.
 */
using System;
using KangarooSolver;
using Rhino;
using Rhino.Geometry;

namespace ConstraintsUI.KangarooWrapper
{
    internal abstract class ArcGoal : GoalObject
    {
        protected Plane plane { get; private set; } = Plane.Unset;

        public ArcGoal(Plane plane)
        {
            this.plane = plane;
        }

        protected Arc GetArc(Point3d start, Point3d center, Point3d end)
        {
            Arc arc;
            // Coinciding start and end give a full circle about center, with radius |start −
            // center| and its second axis perpendicular to the stored plane's normal.
            if (start.DistanceTo(end) < RhinoMath.ZeroTolerance)
            {
                Vector3d startV = start - center;
                Vector3d endV = Vector3d.CrossProduct(plane.Normal, startV);
                arc = new Arc(new Plane(center, startV, endV),
                    startV.Length,
                    Math.PI * 2);
            }
            else
            {
                // The vector named normal is passed as the arc's start tangent, so here the center
                // particle only sets that tangent's direction.
                Vector3d normal = Vector3d.CrossProduct(center - start, plane.ZAxis);
                arc = new Arc(start, normal, end);
            }
            return arc;
        }
    }
}
