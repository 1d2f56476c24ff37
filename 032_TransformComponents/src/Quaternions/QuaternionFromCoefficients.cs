/*
 * Builds a quaternion from four number inputs and outputs it packed as a transform. The defaults
 * 1, 0, 0, 0 give the identity quaternion. Process passes the coefficients straight into the
 * Quaternion constructor without normalising. So (1, 2, 3, 4) stays a quaternion of length √30
 * rather than becoming a unit rotation.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using GrasshopperIO;
using Grasshopper2.UI;
using Rhino.Geometry;
using Grasshopper2.Types.Numeric;
using Rhino;
using Rhino.Collections;
using Grasshopper2.Parameters;

namespace TransformComponents.Quaternions
{
    [Author("ObleDor")]
    [IoId("00000000-ad0d-473e-8f78-daa92b65409a")]
    public sealed class QuaternionFromCoefficients : Component
    {
        public QuaternionFromCoefficients() : base(new Nomen
        (
                "Quaternion From Coefficients",
                "Create a quaternion out of A, B, C, and D coefficients.",
                "Transform", "IJK",
                1, Rank.Vital
        ))
        {

        }

        public QuaternionFromCoefficients(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<double> a = inputs.AddNumber("A", "A", "Scalar coefficient.");
            a.Set(1.0);
            Parameter<double> b = inputs.AddNumber("B", "B", "Coefficient for the i constant.");
            b.Set(0.0);
            Parameter<double> c = inputs.AddNumber("C", "C", "Coefficient for the j constant.");
            c.Set(0.0);
            Parameter<double> d = inputs.AddNumber("D", "D", "Coefficient for the k constant.");
            d.Set(0.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Quaternion", "Q", "Quaternion created out of coefficients.");
        }

        protected override void Process(IDataAccess access)
        {
            // Indices 0 to 3 match the A, B, C, D order declared in AddInputs. Reordering the
            // inputs there would swap coefficients here.
            access.GetItem(0, out double a);
            access.GetItem(1, out double b);
            access.GetItem(2, out double c);
            access.GetItem(3, out double d);

            // The four values go into the constructor as scalar, i, j and k. For example, a =
            // 0.707 and d = 0.707 approximate a 90° turn about Z, since cos 45° ≈ 0.707 is the
            // half-angle cosine.
            access.SetItem(0, new Quaternion(a, b, c, d).ToTransform());
        }
    }
}
