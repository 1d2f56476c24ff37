using System;
using System.Linq;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace CurveComponents.Arcs
{
    [Author("Alex Marlow")]
    [IoId("00000000-a52e-480b-92d7-b268b3c9c775")]
    public sealed class ArcsBetweenCircles : Component
    {
        public ArcsBetweenCircles() : base(new Nomen("Arcs Between Circles", "Create tangent arcs between two circles.", "Curve", "Conic", 20))
        {

        }


        public ArcsBetweenCircles(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddCircle("First Circle", "Ca", "First circle for tangent arc end points.", Access.Item).Set(new Circle(Plane.WorldXY, 2));
            inputs.AddCircle("Second Circle", "Cb", "Second circle for tangent arc end points.").Set(new Circle(new Point3d(4, 4, 0), 2));
            inputs.AddNumber("Radius", "Rd", "Radius of tangent arcs.").Set(1);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddArc("First Arc", "A1", "First tangent arc solution.");
            outputs.AddArc("Second Arc", "A2", "Second tangent arc solution.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Circle circleA);
            access.GetItem(1, out Circle circleB);
            access.GetItem(2, out double radius);

            // On failure no output is set, so both outputs stay empty for this iteration.
            if (!SolveFilletArcs(circleA, circleB, radius, out Arc arcA, out Arc arcB, out string failure))
            {
                access.AddError("Invalid Constraints", failure);
                return;
            }

            access.SetItem(0, arcA);
            access.SetItem(1, arcB);
        }

        public static bool SolveFilletArcs(Circle circleA, Circle circleB, double radius, out Arc arcA, out Arc arcB, out string failure)
        {
            arcA = Arc.Unset;
            arcB = Arc.Unset;
            failure = null;

            #region inputs

            // Undo any rotations on the circles.
            var toWorldXY = Transform.PlaneToPlane(circleA.Plane, Plane.WorldXY);
            // The inverse mapping is built from the original plane before circleA is replaced, so
            // results can be carried back into that plane.
            var fromWorldXY = Transform.PlaneToPlane(Plane.WorldXY, circleA.Plane);

            // After the mapping circleA sits at the origin on WorldXY, so only its radius is kept;
            // circleB is rebuilt on a WorldXY plane at its mapped center.
            circleA = new Circle(Plane.WorldXY, circleA.Radius);
            circleB.Transform(toWorldXY);
            circleB = new Circle(circleB.Center, circleB.Radius);

            double d = circleA.Center.DistanceTo(circleB.Center);

            // Check if one circle is inside of another
            bool aInsideB = d + circleA.Radius < circleB.Radius;
            // Strict comparisons: internally touching circles count as neither inside the other.
            bool bInsideA = d + circleB.Radius < circleA.Radius;

            #endregion

            // Construct arc from tangent point
            Arc BuildArc(Point3d center)
            {
                // Find vectors from suggested translation center to arc circle centers.
                Vector3d arcAVector = circleA.Center - center;
                Vector3d arcBVector = circleB.Center - center;

                // Unitize arc vectors
                arcAVector.Unitize();
                arcBVector.Unitize();

                // If the adjusted circle is on inside, flip vector
                if (bInsideA)
                    arcAVector.Reverse();

                // If the adjusted circle is on inside, flip vector
                if (aInsideB)
                    arcBVector.Reverse();

                // Create a plane for constructing the solution
                Plane plane0 = new(center, Vector3d.XAxis, Vector3d.YAxis);

                // Find angle from the X axis to the first default vector on the plane
                double angleA = Vector3d.VectorAngle(Vector3d.XAxis, arcAVector, Plane.WorldXY);

                // Find angle between vectors
                double angleAB = Vector3d.VectorAngle(arcAVector, arcBVector, Plane.WorldXY);

                // Normalize this angle based on the need for positive or negative angle
                if (angleAB > Math.PI)
                    angleAB -= 2 * Math.PI;

                // Wraps the sweep into about [-pi, pi] so the arc takes the shorter way between
                // the two tangent points.
                if (angleAB < -Math.PI)
                    angleAB += 2 * Math.PI;

                // Construct the arc from the radius, the plane, and two angles on the plane.
                return new Arc(new Circle(plane0, radius), new Interval(angleA, angleA + angleAB));
            }

            // Calculate intersection radius for arc centers
            double r1 = bInsideA ? circleA.Radius - radius : circleA.Radius + radius;
            double r2 = aInsideB ? circleB.Radius - radius : circleB.Radius + radius;

            // Find circle for potential translated curve centers
            var c1 = new Circle(circleA.Plane, r1);
            var c2 = new Circle(circleB.Plane, r2);

            // Each intersection point is the centre of one fillet arc; with no intersection there
            // is no centre at the requested radius.
            if (Intersection.CircleCircle(c1, c2, out Point3d p0, out Point3d p1) == CircleCircleIntersection.None)
            {
                failure = "Circles are too far apart for this radius to admit a fillet solution.";
                return false;
            }

            // A single-point (tangent) intersection presumably fills both points alike, giving two
            // equal arcs.
            arcA = BuildArc(p0);
            arcB = BuildArc(p1);

            // Redo rotation if any
            arcA.Transform(fromWorldXY);
            arcB.Transform(fromWorldXY);

            // Revert if backwards
            {
                // The sign of the cross product Z tells which side of the centre line p0 lies on,
                // so the first output stays on a consistent side.
                var v2 = circleB.Center - circleA.Center;
                var v3 = p0 - circleA.Center;

                var v4 = Vector3d.CrossProduct(v2, v3);
                if (v4.Z < 0.0)
                    // Swap arcs
                    Maths.Swap(ref arcA, ref arcB);
            }
            return true;
        }
    }
}
