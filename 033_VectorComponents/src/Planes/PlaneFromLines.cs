/*
 * Builds a plane through the start of the first line, with its x-axis along that line, and spans
 * it with the second line's direction after rejecting zero-length and parallel lines. The second
 * line's position is ignored, so the plane contains the first line and runs parallel to the
 * second.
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
    [IoIdAttribute("00000000-4b0e-4620-84b1-417496f41352")]
    public sealed class PlaneFromLines : Component
    {
        public PlaneFromLines() :
    base(
    new Nomen("Plane From Lines"
    , "Create a plane out of two lines."
    , "Vector"
    , "Plane"
    , 1
    , Rank.Obscure
    , null))
        {
        }
        public PlaneFromLines(IReader reader)
    : base(reader)
        {
        }


        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddLine("Primary", "L1", "Line controlling plane origin and x-axis direction.").Set(new Line(0, 0, 0, 2, 2, 0));
            inputs.AddLine("Secondary", "L2", "Line parallel to the plane.").Set(new Line(0, -2, 0, 0, 2, 2));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Plane coincident with the primary line and parallel with the secondary line.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Line line1);
            access.GetItem(1, out Line line2);

            // Both directions are checked before UnitTangent is used, because a zero-length line
            // has no direction.
            access.VerifyNonZeroVector(line1.Direction, "primary line");
            access.VerifyNonZeroVector(line2.Direction, "secondary line");

            var origin = line1.From;
            var dir0 = line1.UnitTangent;
            var dir1 = line2.UnitTangent;

            // IsParallelTo returns 1 for parallel, -1 for antiparallel and 0 otherwise, using the
            // constant as its angle tolerance in radians. This test therefore rejects both
            // matching and opposite directions.
            if (0 != dir0.IsParallelTo(dir1, 0.00017453292519943296))
            {
                access.AddError("Parallel Lines", "The primary and secondary lines may not be parallel.");
                // No output is set on this path.
                return;
            }

            var plane = new Plane(origin, dir0, dir1);
            access.SetItem(0, plane);
        }
    }
}
