/*
 * Moves a plane along its z-axis by a distance sampled from a field at the plane origin, keeping
 * its x and y axes unchanged.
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
    [IoIdAttribute("00000000-5440-41de-b652-eab02452caa0")]
    public sealed class OffsetPlane : Component
    {
        public OffsetPlane() :
    base(
    new Nomen("Offset Plane"
    , "Move a plane along its normal vector."
    , "Vector"
    , "Plane"
    , 2
    , Rank.Important
    , null))
        {
        }
        public OffsetPlane(IReader reader)
    : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Plane", "Pl", "Plane to offset.").Set(Plane.WorldXY);
            inputs.AddField("Offset", "Of", "Offset distance.", new UiNumber(2, 1, -100, 100));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPlane("Plane", "Pl", "Moved plane.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane plane);
            access.GetItem(1, out Grasshopper2.Types.Fields.Field offsetField);

            // The field is evaluated only at the origin, so a field that varies in space yields
            // one distance per plane.
            double offset = offsetField.ScalarAt(plane.Origin);
            // ZAxis is unit length for a valid plane, so the move equals the offset, and negative
            // values move against the normal. WorldXY with offset 2 gives origin (0,0,2).
            var delta = offset * plane.ZAxis;

            plane = new Plane(plane.Origin + delta, plane.XAxis, plane.YAxis);
            access.SetItem(0, plane);
        }
    }
}
