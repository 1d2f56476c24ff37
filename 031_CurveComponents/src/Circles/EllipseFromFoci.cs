/*
 * Builds an ellipse from two foci and one point on the curve. The sum of that point's distances to
 * the foci sets the major axis. The input plane, or the plane through the three points,
 * contributes only its normal. A new plane is centred between the foci with its x-axis running
 * from the first focus to the second.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace CurveComponents.Circles
{
    [Author("ObleDor")]
    [IoId("00000000-d6d4-4748-b646-fd2073367f5f")]
    public sealed class EllipseFromFoci : Grasshopper2.Components.Component
    {
        public EllipseFromFoci() : base(new Nomen("Ellipse From Foci", "Create an ellipse out of focal points and a coincident point.", "Curve", "Conic", 55, Rank.Normal, "elD"))
        { }

        public EllipseFromFoci(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Plane", "Pl", "Optional plane for ellipse. If omitted, the three points define the plane.", Access.Item, Requirement.MayBeMissing);
            inputs.AddPoint("First Focus", "F1", "First focal point of ellipse.").Set(Point3d.Origin);
            inputs.AddPoint("Second Focus", "F2", "Second focal point of ellipse.").Set(new Point3d(2, 0, 0));
            inputs.AddPoint("Coincidence", "Pc", "Point coincident with ellipse.").Set(new Point3d(1, 0.5, 0));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Ellipse", "El", "Ellipse from foci and coincidence.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem<Point3d>(1, out Point3d current);
            access.GetItem<Point3d>(2, out Point3d next);
            access.GetItem<Point3d>(3, out Point3d coincident);
            // GetItem's return value tells whether the optional plane was supplied; when it was,
            // the foci are moved onto it with ClosestPoint.
            if (access.GetItem<Plane>(0, out Plane plane))
            {
                current = plane.ClosestPoint(current);
                next = plane.ClosestPoint(next);
            }
            else
            {
                access.VerifyNonColinear(current, next, coincident, "first focus", "second focus", "coincidence");
                // Without a plane, the three points define one, and an invalid result stops
                // Process with an error before any output is set.
                plane = new Plane(current, next, coincident);
                if(!plane.IsValid)
                {
                    access.AddError("Ambiguous Plane", "The three input points do not unambiguously define a plane for the ellipse.");
                    return;
                }
            }
            // Defaults: foci (0,0,0) and (2,0,0) with point (1,0.5,0) give d0 = d1 = 1.118, so
            // semiRadY = 1.118 is the semi-major radius, semiRadX = 1 is half the focal distance
            // and c = sqrt(1.25 - 1) = 0.5 is the semi-minor radius.
            Point3d centre = (current + next) * 0.5;
            double semiRadX = current.DistanceTo(next) * 0.5;
            double d0 = current.DistanceTo(coincident);
            double d1 = next.DistanceTo(coincident);
            double semiRadY = (d0 + d1) * 0.5;
            double c = Math.Sqrt(semiRadY * semiRadY - semiRadX * semiRadX);
            Vector3d x = next - current;
            // Crossing the original normal with the focal direction gives a y-axis inside that
            // plane at right angles to x.
            Vector3d y = Vector3d.CrossProduct(plane.Normal, x);
            plane = new Plane(centre, x, y);
            Ellipse ellipse = new(plane, semiRadY, c);
            access.SetItem(0, ellipse.ToNurbsCurve());
        }
    }
}
