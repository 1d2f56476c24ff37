/*
 * Outputs the multiplicative inverse of a quaternion passed as a transform. Process converts the
 * input, inverts it in place with RhinoCommon's Invert, and writes the result back as a transform.
 * When Invert fails, the component reports why if the input is zero or invalid, then passes the
 * original input transform through instead of a result. For the default (1, 2, 3, 4), the inverse
 * is the conjugate (1, -2, -3, -4) divided by the squared length 30.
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
    [IoId("00000000-c894-4cb3-9d24-a3f8ca1516f9")]
    public sealed class InverseQuaternion : Component
    {
        public InverseQuaternion() : base(new Nomen
        (
            "Invert Quaternion",
            "Invert a quaternion by dividing all vector coefficients by the negative of the length squared.",
            "Transform", "IJK",
            2
        ))
        {

        }

        public InverseQuaternion(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Transform> quaternion_in = inputs.AddTransform("Quaternion", "Q", "Quaternion to invert.");
            quaternion_in.Set(new Quaternion(1.0, 2.0, 3.0, 4.0).ToTransform());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Quaternion", "Q", "Inverted quaternion.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetQuaternion(0, out Quaternion quaternion);

            // Invert modifies the local quaternion and returns whether it succeeded. On the false
            // branch that local value is not used as the output.
            if (!quaternion.Invert())
            {
                if (quaternion.IsZero) access.AddError("Zero Quaternion", $"The '{access.NameIn(0)}' input contains a zero-quaternion which cannot be reversed.");
                else if (!quaternion.IsValid) access.AddError("Invalid Quaternion", $"The '{access.NameIn(0)}' input contains a invalid quaternion which cannot be reversed.");

                // The original transform is read again from input 0 so the output carries exactly
                // what came in. If neither error test matched, it is still passed through, just
                // without a message.
                access.GetItem<Transform>(0, out Transform q_orig);
                access.SetItem(0, q_orig);
                return;
            }

            access.SetItem(0, quaternion.ToTransform());
        }
    }
}
