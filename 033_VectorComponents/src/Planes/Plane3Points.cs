/*
 * Builds a plane whose origin is the first point, whose x-axis points toward the second point, and
 * whose y-axis lies on the third point's side within the plane of all three.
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
    [IoIdAttribute("00000000-e116-4b8f-bbc7-667bf45feb1b")]
    public sealed class Plane3Points : Component
    {
        public Plane3Points() :
    base(
    new Nomen("Plane 3 Points"
    , "Create a plane out of an origin point and two coincident points."
    , "Vector"
    , "Plane"
    , 1
    , Rank.Obscure
    , null))
        {
        }
        public Plane3Points(IReader reader)
    : base(reader)
        {
        }

       

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Origin", "Or", "Plane origin point.").Set(Point3d.Origin);
            inputs.AddPoint("X Point", "Px", "Plane x-axis direction point.").Set(new Point3d(1,0,0));
            inputs.AddPoint("Y Point", "Py", "Plane y-axis direction point.").Set(new Point3d(0, 1, 0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Plane coincident with three points.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Point3d origin);
            access.GetItem(1, out Point3d px);
            access.GetItem(2, out Point3d py);

            // Checked before the directions are built, because collinear points give parallel
            // directions, and those cannot span a plane.
            access.VerifyNonColinear(origin, px, py, "origin", "X point", "Y point");

            var dir0 = px - origin;
            var dir1 = py - origin;
            // The constructor uses dir0 as x and takes the part of dir1 perpendicular to it as y.
            // The defaults (0,0,0), (1,0,0) and (0,1,0) produce WorldXY, and swapping the X and Y
            // points reverses the normal.
            access.SetItem(0, new Plane(origin, dir0, dir1));
        }
    }
}
