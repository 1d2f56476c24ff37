/*
 * Builds a plane at a given point whose z-axis is a direction sampled from a vector field at that
 * point. The x and y axes come from rotating the world x and y axes by the rotation that carries
 * world Z onto that normal.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.Undo.Actions;
using Grasshopper2.Types.Fields;
using VectorComponents;

namespace VectorComponents.Planes
{
    [AuthorAttribute("ObleDor")]
    [IoIdAttribute("00000000-b4aa-4290-b169-3cfb137644fd")]
    public sealed class PlaneFromNormal : Component
    {
        public PlaneFromNormal() :
    base(
    new Nomen("Plane Normal"
    , "Create a plane out of an origin point and a normal vector."
    , "Vector"
    , "Plane"
    , 1
    , Rank.Important
    , null))
        {
        }
        public PlaneFromNormal(IReader reader)
    : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Origin", "Or", "Plane origin point.").Set(Point3d.Origin);
            inputs.AddField("Normal", "Nr", "Plane normal, or z-axis, direction.").Set(Vector3d.ZAxis);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Plane with specified origin point and normal direction. Note that this plane has an undefined, and therefore arbitrary, xy-orientation.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Point3d point);
            access.GetItem(1, out Field field);

            // The field is evaluated at the origin point, so a varying field gives each point its
            // own normal.
            var normal = field.VectorAt(point);
            access.VerifyUnitVector(ref normal, "normal");

            // Rotating WorldXY's axes keeps them perpendicular to each other and to the normal.
            // The default +Z normal gives the identity, which yields WorldXY moved to the point.
            // The centre only affects points, not the direction vectors transformed here.
            var xform = Transform.Rotation(Vector3d.ZAxis, normal, Point3d.Origin);
            var xAxis = Vector3d.XAxis;
            var yAxis = Vector3d.YAxis;
            xAxis.Transform(xform);
            yAxis.Transform(xform);

            var plane = new Plane(point, xAxis, yAxis);
            access.SetItem(0, plane);
        }
    }
}
