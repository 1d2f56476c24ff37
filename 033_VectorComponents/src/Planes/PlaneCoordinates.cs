/*
 * Expresses a world point in a plane's local frame. The x and y values are the projection
 * parameters along the plane axes, and z is the signed distance along the plane normal.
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
    [IoIdAttribute("00000000-71c4-4fcb-bae8-e9b0213988f3")]
    public sealed class PlaneCoordinates : Component
    {
        public PlaneCoordinates() :
    base(
    new Nomen("Plane Coordinates"
    , "Compute the cartesian plane coordinates of a point in world space."
    , "Vector"
    , "Plane"
    , 3
    , Rank.Obscure
    , null))
        {
        }
        public PlaneCoordinates(IReader reader)
    : base(reader)
        {
        }


        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Point", "Pt", "Point in world XYZ space.").Set(new Point3d(1, 2, 0.5));
            inputs.AddPlane("Plane", "Pl", "Plane describing the local cartesian coordinate system.").Set(Plane.WorldYZ);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("X Coordinate", "X", "X coordinate of the point in the plane coordinate system.");
            outputs.AddNumber("Y Coordinate", "Y", "Y coordinate of the point in the plane coordinate system.");
            outputs.AddNumber("Z Coordinate", "Z", "Z coordinate of the point in the plane coordinate system.");
        }

        protected override void Process(IDataAccess access)
        {
            // The input order is point then plane, the reverse of the closest point component.
            access.GetItem(0, out Point3d point);
            access.GetItem(1, out Plane plane);

            plane.ClosestParameter(point, out double u, out double v);
            // This is signed, so points behind the plane give a negative z coordinate.
            double h = plane.DistanceTo(point);

            // With the defaults (1,2,0.5) and WorldYZ, whose axes are world Y, Z and X, the
            // outputs are 2, 0.5 and 1.
            access.SetItem(0, u);
            access.SetItem(1, v);
            access.SetItem(2, h);
        }
    }
}
