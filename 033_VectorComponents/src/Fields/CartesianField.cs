/*
 * Builds a vector field from three scalar fields, one each for the world X, Y and Z components, by
 * passing them in that order to the library's CartesianField. Process reads the three inputs and
 * sets the composed field as the only output; it does no checking or conversion of its own.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Fields.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Fields
{
    [Author("ObleDor"), IoId("00000000-0af1-40a7-8704-1f98ac91c5e9")]
    public sealed class CartesianField : Component
    {
        public CartesianField() : base(new Nomen("Compose Field XYZ", "Create a field out of x, y, and z scalar components.", "Vector", "Field", 6)) { }
        public CartesianField(GrasshopperIO.IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddField("X Component", "X", "Scalar field component in the world X direction.", new UiNumber(2, 1, -10, 10));
            inputs.AddField("Y Component", "Y", "Scalar field component in the world Y direction.", new UiNumber(2, 1, -10, 10));
            // Unlike X and Y, the Z input is given a UiNumber whose second argument is 0 rather
            // than 1.
            inputs.AddField("Z Component", "Z", "Scalar field component in the world Z direction.", new UiNumber(2, 0, -10, 10));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddField("Field", "Fl", "Composed vector field.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field fieldX);
            access.GetItem(1, out Field fieldY);
            access.GetItem(2, out Field fieldZ);
            // The type is fully qualified because this component shares the name CartesianField
            // with the library type it constructs.
            access.SetItem(0, new Grasshopper2.Types.Fields.Standard.CartesianField(fieldX, fieldY, fieldZ));
        }
    }
}
