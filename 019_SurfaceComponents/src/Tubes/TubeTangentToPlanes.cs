/*
 * Produces the four fixed-radius cylinders tangent to two planes, one for each pair of sides.
 * Process rejects parallel planes, then calls Axis once for each sign pair. Axis offsets each
 * plane by the signed radius along its normal, and the line where the offset planes meet is a
 * cylinder axis exactly one radius from both inputs. Each quadrant succeeds or fails on its own,
 * so some outputs can be set while others report errors.
 */
using System;
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Shapes;

namespace SurfaceComponents.Tubes
{
    /// <summary>
    /// A component that constructs a proper cylinder of a fixed radius r tangent to two planes. The results are 4 solid tubes,
    /// each of which is in a different quadrant with respect to the two input planes. In some cases, not all quadrants will
    /// be valid.
    /// </summary>
    [IoId("00000000-75a9-4d79-88a9-4eff9d8ff548")]
    [Author("MarkT")]
    public sealed class TubeTangentToPlanes : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeTangentToPlanes"/> component.
        /// </summary>
        public TubeTangentToPlanes() : base(new Nomen("Tube Tangent To Planes", "Create a cylinder with a fixed radius tangent to two planes.", "Surface", "Primitive", 41)) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeTangentToPlanes"/> component.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public TubeTangentToPlanes(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane ("Plane A", "Pa", "First tangent plane."     ).Set(Plane.WorldXY);
            inputs.AddPlane ("Plane B", "Pb", "Second tangent plane."    ).Set(new Plane(Point3d.Origin, new Vector3d(-1.0, 0.0, 1.0)));
            inputs.AddNumber("Radius" , "Rd", "Radius of cylinder."      ).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTube("Cylinder A", "Ca", "Cylinder in the A+ and B+ region.");
            outputs.AddTube("Cylinder B", "Cb", "Cylinder in the A+ and B- region.");
            outputs.AddTube("Cylinder C", "Cc", "Cylinder in the A- and B+ region.");
            outputs.AddTube("Cylinder D", "Cd", "Cylinder in the A- and B- region.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane a);
            access.GetItem(1, out Plane b);
            access.GetItem(2, out double radius);
            // A negative radius is folded to its magnitude, so only the sign pairs below decide
            // which side of each plane is used.
            radius = Math.Abs(radius);

            // This intersection only rejects parallel planes; its line is overwritten by the Axis
            // calls.
            if (!Rhino.Geometry.Intersect.Intersection.PlanePlane(a, b, out var axis))
            {
                access.AddError("Invalid inputs.", "Tangent planes do not intersect.");
                return;
            }

            if (Axis(a, b, radius, radius, out axis))
                access.SetItem(0, new Tube(new Plane(axis.From, axis.Direction), axis.Length, radius, radius, double.PositiveInfinity));
            else
                access.AddError("Failed Tube", "The (A+, B+) tangent tube could not be constructed.");

            if (Axis(a, b, radius, -radius, out axis))
                access.SetItem(1, new Tube(new Plane(axis.From, axis.Direction), axis.Length, radius, radius, double.PositiveInfinity));
            else
                access.AddError("Failed Tube", "The (A+, B-) tangent tube could not be constructed.");

            if (Axis(a, b, -radius, radius, out axis))
                access.SetItem(2, new Tube(new Plane(axis.From, axis.Direction), axis.Length, radius, radius, double.PositiveInfinity));
            else
                access.AddError("Failed Tube", "The (A-, B+) tangent tube could not be constructed.");

            if (Axis(a, b, -radius, -radius, out axis))
                access.SetItem(3, new Tube(new Plane(axis.From, axis.Direction), axis.Length, radius, radius, double.PositiveInfinity));
            else
                access.AddError("Failed Tube", "The (A-, B-) tangent tube could not be constructed.");
        }

        /// <summary>
        /// Plane is a struct, so moving the origins changes only the local copies, not the caller's
        /// planes.
        /// </summary>
        private static bool Axis(Plane a, Plane b, double da, double db, out Line axis)
        {
            a.Origin += a.ZAxis * da;
            b.Origin += b.ZAxis * db;

            if (!Rhino.Geometry.Intersect.Intersection.PlanePlane(a, b, out axis))
                return false;

            // The axis ends are the projections of the two offset origins onto the intersection
            // line, so the cylinder spans between them.
            double ta = axis.ClosestParameter(a.Origin);
            double tb = axis.ClosestParameter(b.Origin);

            Point3d ca = axis.PointAt(ta);
            Point3d cb = axis.PointAt(tb);
            double dist = ca.DistanceTo(cb);
            // Axes shorter than 1.0 are stretched evenly to that length, and the sign keeps both
            // ends moving outward whichever end is ahead; e.g. dist 0.4 gives s = 0.3 per end.
            // With the default planes, both (A+, B+) origins project to (-0.414, 0, 1), so dist is
            // 0 and a unit-length cylinder is centred there.
            if (dist < 1.0)
            {
                double s = (ta <= tb ? 1.0 : -1.0) * (1.0 - dist) / 2.0;
                ca -= s * axis.UnitTangent;
                cb += s * axis.UnitTangent;
            }

            axis = new Line(ca, cb);
            return true;
        }
    }
}
