/*
 * Outputs the cross product of two input vectors and its length.
 */
using Eto.Forms;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Vectors
{
    [IoId("00000000-fa4b-46c2-8576-19a9c7b5f361")]
    [Author("ObleDor")]
    public sealed class CrossProduct : Component
    {
        public CrossProduct() : base(new Nomen("Cross Product", "Compute the cross product of two vectors.", "Maths", "Operator",
                                               20, Rank.Normal, "ProductB")) { }
        public CrossProduct(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // With the default X and Y axes, an unconnected component yields the Z axis, with
            // magnitude 1.
            inputs.AddVector("Vector A", "A", "First vector.").Set(Vector3d.XAxis);
            inputs.AddVector("Vector B", "B", "Second vector.").Set(Vector3d.YAxis);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddVector("Cross Product", "Dp", "Dot product result of $A×B$.");
            outputs.AddNumber("Magnitude", "Mg", "Magnitude of cross product.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Vector3d A);
            access.GetItem(1, out Vector3d B);

            Vector3d result = Vector3d.CrossProduct(A, B);
            access.SetItem(0, result);
            // The length equals |A|·|B|·sin θ. It is 0 for parallel vectors or when either input
            // is zero.
            access.SetItem(1, result.Length);
        }
    }
}
