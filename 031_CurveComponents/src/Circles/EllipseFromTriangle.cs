/*
 * Builds a triangle's Steiner inellipse by affinely mapping the incircle of a unit equilateral
 * triangle onto the input triangle. Affine maps keep tangency and edge midpoints, so the image
 * touches each edge at its midpoint. The triangle's plane is output too, hidden from display.
 */
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Types.Shapes;
using System;

namespace CurveComponents.Circles
{
    [Author("EvvaLia")]
    [IoId("00000000-6d87-4fc1-8e19-2ffecb061750")]
    public sealed class EllipseFromTriangle : Grasshopper2.Components.Component
    {
        public EllipseFromTriangle() : base(new Nomen("Ellipse In Triangle", "Create the inscribed ellipse, or Steiner ellipse, inside a bounding triangle.", "Curve", "Conic", 55, Rank.Normal, "elC"))
        { }
        public EllipseFromTriangle(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddTriangle("Triangle", "Tr", "Bounding triangle.").Set(new Triangle(
                new Point3d(-2, 0, 0),
                new Point3d(0, 4, 0),
                new Point3d(2, 0, 0)
            ));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Ellipse", "El", "Ellipse bounded by a triangle.");
            outputs.AddPlane("Plane", "Pl", "Plane of the ellipse.");
            outputs[1].Display = ObjectDisplay.Hidden;
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem<Triangle>(0, out Triangle triangle);
            Point3d p0 = triangle.A;
            Point3d p1 = triangle.B;
            Point3d p2 = triangle.C;
            Line e0 = new(p0, p1);
            Plane plane = new(p0, p1, p2);
            // length of the first edge
            double sideLength = e0.Length;
            // height of the third vertex above the first edge
            double altitude = e0.DistanceTo(p2, false);
            // ciX is the offset of p2's foot from the edge midpoint. For the default triangle, t =
            // 0.4 along an edge of length 4.472 gives ciX = -0.447, and the altitude is 3.578.
            double ciX = e0.ClosestParameter(p2);
            ciX = (ciX - 0.5) * sideLength;

            // Stretches the unit triangle, with base (0,0)-(1,0) and apex height sqrt(0.75), to
            // base sideLength and height altitude, and flattens Z.
            Transform mb0 = Transform.Scale(Plane.WorldXY, sideLength, altitude * (1d / Math.Sqrt(0.75)), 0);
            // Each point moves along x by y times ciX / altitude, which carries the apex from
            // above the base midpoint to above p2's foot.
            Transform mb1 = Transform.Shear(Plane.WorldXY, new Vector3d(1, 0, 0), new Vector3d(ciX / altitude, 1, 0), new Vector3d(0, 0, 1));
            Transform mb2 = Transform.ChangeBasis(plane, Plane.WorldXY);

            // tan(30°)/2 ≈ 0.2887 is that unit triangle's inradius, so a circle centred at (0.5,
            // r) touches all three of its edges.
            double r = Math.Tan(Math.PI / 6d) / 2;
            var ellipse1 = new ArcCurve(new Circle(new Point3d(0.5, r, 0), r)).ToNurbsCurve();

            ellipse1.Transform(mb0);
            ellipse1.Transform(mb1);
            ellipse1.Transform(mb2);
            access.SetItem(0, ellipse1);
            access.SetItem(1, plane);
        }

    }
}
