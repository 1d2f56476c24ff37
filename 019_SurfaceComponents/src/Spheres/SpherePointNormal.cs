/*
 * Finds the sphere that passes through two points and has a given surface normal at the first
 * point. The centre must lie on the normal line through the first point and also on the plane that
 * bisects the two points. Intersecting that line with that plane gives the centre, and the radius
 * is the distance from the centre back to the first point.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types.Fields;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace SurfaceComponents.Spheres
{
    /// <summary>
    /// Create a sphere normal to one point and coincident with another.
    /// </summary>
    [IoId("00000000-2fbf-4ed1-bfed-0595fe3fabc3"), Author("ObleDor")]
    public sealed class SpherePointNormal : Component
    {
        public SpherePointNormal()
        : base(
            new Nomen(
                "Sphere Point Normal",
                "Create a sphere normal to one point and coincident with another.",
                "Surface", "Primitive",
                21, Rank.Important)) { }

        public SpherePointNormal(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Normal Point", "Pn", "Plane tangent to sphere.").Set(
                new Point3d(0, 0, 0));
            inputs.AddField("Normal Direction", "Dn", "Normal direction at point.").Set(
                Vector3d.ZAxis);
            inputs.AddPoint("Coincident Point", "Pc", "Point coincident with sphere.").Set(
                new Point3d(1, 1, -1));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSphere("Sphere", "Sp", "Sphere coincident with both input points and normal to the first.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Point3d pn);
            // The direction input is a field, so it is sampled at the normal point to get a single
            // vector.
            access.GetItem(1, out Field dn);
            access.GetItem(2, out Point3d pc);

            // Protection.
            if (pn.DistanceTo(pc) < 1e-64)
            {
                // Coincident points give a degenerate sphere of radius zero at that point.
                access.SetItem(0, new Sphere(new Plane(pn, Vector3d.XAxis, Vector3d.YAxis), 0.0));
                return;
            }

            // Setup.
            Vector3d ndn = dn.VectorAt(pn);
            // The line runs from pn toward pn - ndn, so the centre is sought on the side opposite
            // the given normal.
            Line normal = new Line(pn, -ndn);

            Point3d m = 0.5 * pn + 0.5 * pc;
            // Every point on this bisector plane is the same distance from pn and pc, which is
            // what a sphere centre needs.
            Plane planar = new Plane(m, pn - pc);

            // Plane intersection.
            if (!Intersection.LinePlane(normal, planar, out double t))
            {
                access.AddError("Perpendicular normal.", "When the sphere normal is perpendicular to the span, a sphere of infinite radius is implied.");
                return;
            }

            // Sphere construction.
            Point3d center = normal.PointAt(t);
            // With the defaults the radius is 1.5, and pc = (1, 1, -1) also lies 1.5 from the
            // centre. The sphere's axis follows the line direction, which is -ndn.
            access.SetItem(0, new Sphere(new Plane(center, normal.Direction), center.DistanceTo(pn)));
        }
    }
}
