/*
 * Builds an ellipse with the string construction: two foci projected onto the given plane, and a
 * string length equal to the major axis. A new plane is centred between the foci with its x-axis
 * along them, keeping only the input plane's normal.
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
    [IoId("00000000-a2ef-41e2-8d56-737f82ebf11f")]
    public sealed class EllipseFromString : Grasshopper2.Components.Component
    {
        public EllipseFromString() : base(new Nomen("Ellipse From String", "Create an ellipse out of focal points and the length of a string connecting both points.", "Curve", "Conic", 55, Rank.Normal, "elE"))
        { }

        public EllipseFromString(IReader reader) : base(reader)
        { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane(nameof(Plane), "Pl", "Plane for ellipse.").Set(Plane.WorldXY);
            inputs.AddPoint("First Focus", "F1", "First focal point of ellipse.").Set(Point3d.Origin);
            inputs.AddPoint("Second Focus", "F2", "Second focal point of ellipse.").Set(new Point3d(2, 0, 0));
            inputs.AddNumber("String Length", "Ln", "Total length of the two line segments making up the string.").Set(3);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Ellipse", "El", "Ellipse from foci and string length.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem<Plane>(0, out Plane plane);
            access.GetItem<Point3d>(1, out Point3d first);
            access.GetItem<Point3d>(2, out Point3d second);
            access.GetItem<double>(3, out double length);
            first = plane.ClosestPoint(first);
            second = plane.ClosestPoint(second);
            Point3d centre = (first + second) * 0.5;
            double dist = first.DistanceTo(second);
            // A string shorter than the focal distance can't reach any point on the curve and
            // would make the square root argument below negative, so it is rejected.
            if (length < dist)
            {
                access.AddError("Short String", "The string ought to be at least as long as the distance between the focal points.");
                return;
            }
            // Defaults: foci 2 apart and length 3 give semiRadX = 1 (half the focal distance),
            // semiRadY = 1.5 (the semi-major radius) and c = sqrt(2.25 - 1) ≈ 1.118 (the
            // semi-minor radius).
            double semiRadX = dist / 2;
            double semiRadY = length / 2;
            double c = Math.Sqrt(semiRadY * semiRadY - semiRadX * semiRadX);
            Vector3d x = second - first;
            Vector3d y = Vector3d.CrossProduct(plane.Normal, x);
            plane = new Plane(centre, x, y);
            // The first radius, semiRadY, lies along x, the focal direction.
            Ellipse ellipse = new(plane, semiRadY, c);
            access.SetItem(0, ellipse.ToNurbsCurve());
        }
    }
}
