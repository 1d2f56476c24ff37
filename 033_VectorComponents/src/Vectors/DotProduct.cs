/*
 * Outputs the dot product of two input vectors as a number.
 */
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;

namespace VectorComponents.Vectors
{
    [IoId("00000000-6ae2-4f67-846b-dfbf91c030ef")]
    [Author("ObleDor")]
    public sealed class DotProduct : Component
    {
        public DotProduct() : base(new Nomen("Dot Product", "Compute the dot product of two vectors.", "Maths", "Operator",
                                   20, Rank.Normal, "ProductA")) { }
        public DotProduct(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddVector("Vector A", "A", "First vector.").Set(new Rhino.Geometry.Vector3d(1, 0, 0));
            // With these defaults the result is 1·0.5 + 0·0.5 + 0·0 = 0.5.
            inputs.AddVector("Vector B", "B", "Second vector.").Set(new Rhino.Geometry.Vector3d(0.5, 0.5, 0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("Dot Product", "Dp", "Dot product result of A•B.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Rhino.Geometry.Vector3d A);
            access.GetItem(1, out Rhino.Geometry.Vector3d B);

            // In RhinoCommon, multiplying two Vector3d values gives their dot product.
            access.SetItem(0, A * B);
        }
    }
}
