/*
 * Builds a right cone frustum around a given axis whose side touches a given plane. If the plane
 * cuts the axis, the axis is trimmed first. Planes perpendicular to the axis at each end are then
 * intersected with the tangent plane, and each end radius is the distance from the axis end to its
 * intersection line.
 */
using Rhino.Geometry;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Types.Shapes;
using Rhino.Geometry.Intersect;

namespace SurfaceComponents.Tubes
{
    /// <summary>
    /// A component that constructs a right truncated cone tangent to a plane. The tube axis follows the input line.
    /// </summary>
    [IoId("00000000-3207-4061-9ed5-f83530146ee0")]
    [Author("MarkT")]
    public sealed class TubeTangentToPlane : Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeTangentToPlane"/> component.
        /// </summary>
        public TubeTangentToPlane() : base(new Nomen("Tube Tangent To Plane", "Create a trucated cone tangent to a plane.", "Surface", "Primitive", 41)) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="TubeTangentToPlane"/> component.
        /// </summary>
        /// <param name="reader">Reader.</param>
        public TubeTangentToPlane(GrasshopperIO.IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddLine( "Axis" , "Ax", "Cone axis line."     ).Set(new Line(0.0, 0.0, 0.5, 2.0, 2.0, 1.0));
            inputs.AddPlane("Plane", "Pl", "Plane tangent to cone.").Set(Plane.WorldXY);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTube("Cone", "Cn", "Cone tangent with plane.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Line ax);
            access.GetItem(1, out Plane tp);
            access.VerifyNonZeroVector(ax.Direction, "axis");

            // A parameter strictly between 0 and 1 means the plane cuts the segment itself, and
            // the longer part is kept; e.g. t = 0.3 keeps PointAt(0.3) to To, 70% of the axis.
            if (Intersection.LinePlane(ax, tp, out var t) && t > 0.0 && t < 1.0)
            {
                access.AddWarning("Intersecting axis.", "Axis ought not intersect the tangent plane.");
                ax = t <= 0.5 ? new Line(ax.PointAt(t), ax.To) : new Line(ax.From, ax.PointAt(t));
            }

            var pl1 = new Plane(ax.From, ax.Direction);
            var pl2 = new Plane(ax.To,   ax.Direction);

            // Fails when a perpendicular plane is parallel to the tangent plane, which happens
            // when the axis is perpendicular to it.
            if (!Intersection.PlanePlane(pl1, tp, out Line li))
            {
                access.AddError("Non-intersecting axis.", "Axis perpendicular at start does not intersect the tangent plane.");
                return;
            }

            if (!Intersection.PlanePlane(pl2, tp, out Line lf))
            {
                access.AddError("Non-intersecting axis.", "Axis perpendicular at end does not intersect the tangent plane.");
                return;
            }

            // The false flag measures to the infinite line. For the defaults, an axis from
            // (0,0,0.5) to (2,2,1) over WorldXY, this gives radii of about 0.51 and 1.02, in
            // proportion to each end's height above the plane.
            double rd1 = ax.From.DistanceTo(li.ClosestPoint(ax.From, false));
            double rd2 = ax.To  .DistanceTo(lf.ClosestPoint(ax.To  , false));

            access.SetItem(0, new Tube(pl1, ax.Length, rd1, rd2, double.PositiveInfinity));   
        }
    }
}
