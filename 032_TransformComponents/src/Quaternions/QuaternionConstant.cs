/*
 * Produces one of a few fixed quaternions, chosen by an enum input, and outputs it as a transform.
 * Process reads the Standard value and starts from the identity quaternion. The switch replaces it
 * for I, J, K or Z. Any other value, including Identity itself, falls through and keeps the
 * identity.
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
    [IoId("00000000-cbf0-4d00-a016-815554eebf9d")]
    public sealed class QuaternionConstant : Component
    {
        public QuaternionConstant() : base(new Nomen
        (
            "Quaternion Standard",
            "Create a quaternion standard value.",
            "Transform", "IJK",
            1
        ))
        {

        }

        public QuaternionConstant(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The enum input defaults to Standard.Identity, which needs no switch case because qu
            // already starts as the identity.
            IntegerParameter standard_in = inputs.AddEnum("Standard", "St", "Standard to create.", Standard.Identity);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Quaternion", "Q", "Standard quaternion.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Standard standard);

            Quaternion qu = Quaternion.Identity;

            switch (standard)
            {
                case Standard.I:
                    qu = Quaternion.I;
                    break;
                case Standard.J:
                    qu = Quaternion.J;
                    break;
                case Standard.K:
                    qu = Quaternion.K;
                    break;
                // Z selects Quaternion.Zero, (0, 0, 0, 0), which is not a rotation and which
                // InverseQuaternion reports as a zero-quaternion.
                case Standard.Z:
                    qu = Quaternion.Zero;
                    break;
            }

            access.SetItem(0, qu.ToTransform());
        }
    }
}
