/*
 * Projects a point onto a plane and reports the foot of the projection, its coordinates along the
 * plane axes, and the unsigned distance between the point and that foot.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Undo.Actions;

namespace VectorComponents.Planes
{
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-a95a-4c4a-9a26-6085c0bfa96e")]
    public sealed class PlaneClosestPoint : Component
    {
        public PlaneClosestPoint() :
    base(
    new Nomen("Plane Closest Point"
    , "Find the point on a plane closest to a given point."
    , "Vector"
    , "Plane"
    , 3
    , Rank.Obscure
    , null))
        {
        }
        public PlaneClosestPoint(IReader reader)
    : base(reader)
        {
        }


        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Plane", "Pl", "Plane to project onto.").Set(Plane.WorldXY);
            inputs.AddPoint("Point", "Pt", "Point in world space to project.").Set(new Point3d(1.0, 2.0, 0.5));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Point", "Pt", "Point on plane closest to input point.");
            outputs.AddUvPoint("Parameters", "Uv", "Plane parameters of closest point.");
            outputs.AddNumber("Distance", "Dx", "Distance between input point and closest point.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            access.GetItem(1, out Point3d point);

            // u and v are the offsets along the x and y axes from the origin. PointAt rebuilds
            // origin + u·X + v·Y, which is the perpendicular foot.
            plane.ClosestParameter(point, out double u, out double v);
            var closestPoint = plane.PointAt(u, v);

            access.SetItem(0, closestPoint);
            access.SetItem(1, new Point2d(u,v));
            // A distance between points is never negative, unlike the signed plane distance used
            // by PlaneCoordinates. The defaults WorldXY and (1,2,0.5) give (1,2,0), uv (1,2) and
            // 0.5.
            access.SetItem(2, closestPoint.DistanceTo(point));
        }
    }
}
