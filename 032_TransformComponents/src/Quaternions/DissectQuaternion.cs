/*
 * Splits a quaternion, read from a transform input, into its four coefficients as separate
 * numbers. GetQuaternion converts input 0. Process writes A to output 0, and B, C and D (the i, j
 * and k parts) to outputs 1 to 3 in that order. The default input is the identity quaternion, so
 * an unconnected component reports 1, 0, 0 and 0.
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
using Grasshopper2.Data;

namespace TransformComponents.Quaternions
{
    [Author("ObleDor")]
    [IoId("00000000-f0b7-4f75-9ba4-b394ad002b84")]
    public sealed class DissectQuaternion : Component
    {
        public DissectQuaternion() : base(new Nomen
        (
            "Dissect Quaternion",
            "Dissect a quaternion by extracting the A, B, C, and D coefficients.",
            "Transform", "IJK",
            10, Rank.Vital
        ))
        {

        }

        public DissectQuaternion(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Transform> quaternion_in = inputs.AddTransform("Quaternion", "Q", "Quaternion to dissect.");
            quaternion_in.Set(Quaternion.Identity.ToTransform());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("A", "A", "Scalar coefficient.");
            outputs.AddNumber("B", "B", "I coefficient.");
            outputs.AddNumber("C", "C", "J coefficient.");
            outputs.AddNumber("D", "D", "K coefficient.");
        }

        protected override void Process(IDataAccess access)
        {
            // The output order matches the input order of QuaternionFromCoefficients: A, B, C and
            // D at indices 0 to 3.
            access.GetQuaternion(0, out Quaternion quaternion);

            access.SetItem(0, quaternion.A);
            access.SetItem(1, quaternion.B);
            access.SetItem(2, quaternion.C);
            access.SetItem(3, quaternion.D);
        }
    }
}
