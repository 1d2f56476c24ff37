/*
 * Builds a plane whose origin is the start of a line, whose x-axis runs along the line, and whose
 * y-axis leans toward a cue point, so both the line and the cue point lie in the plane.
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
    [IoIdAttribute("00000000-a16a-4f17-93fe-c4a094012b1e")]
    public sealed class PlaneFromLineAndPoint : Component
    {
        public PlaneFromLineAndPoint() :
    base(
    new Nomen("Plane Axial Line"
    , "Create a plane out of an axial line and a cue point."
    , "Vector"
    , "Plane"
    , 1
    , Rank.Obscure
    , null))
        {
        }
        public PlaneFromLineAndPoint(IReader reader)
    : base(reader)
        {
        }



        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddLine("Axis", "Ax", "Axial line, defines the plane's origin and x-axis direction.").Set(new Line(0, 0, 0, 2, 0, 0));
            inputs.AddPoint("Cue Point", "Pt", "Cue point for plane orientation.").Set(new Point3d(0, 1, 1));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Plane from axial line and cue point.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Line line);
            access.GetItem(1, out Point3d point);

            // Only the line's start and direction matter, not its length. The constructor keeps
            // the part of point - From that is perpendicular to x as the y-axis, so the defaults
            // give x (1,0,0), y (0,0.707,0.707) and normal (0,-0.707,0.707).
            var plane = new Plane(line.From, line.UnitTangent, point - line.From);
            access.SetItem(0, plane);
        }
    }
}
