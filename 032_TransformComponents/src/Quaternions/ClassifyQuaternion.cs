/*
 * Reports five yes/no properties of a quaternion that arrives in a transform parameter. Process
 * first checks that the transform can be read as a quaternion; if it cannot, every output is
 * false. Otherwise it converts the transform and reads RhinoCommon's validity, zero, scalar and
 * vector flags, plus a length test. With the default input (1, 2, 3, 4) the results are valid, not
 * zero, not scalar, vector, and not unit, since its length is √30 ≈ 5.48.
 */
using System;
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
    [IoId("00000000-1015-40f2-8d7c-ecc6b6fd2356")]
    public sealed class ClassifyQuaternion : Component
    {
        public ClassifyQuaternion() : base(new Nomen
        (
            "Classify Quaternion",
            "Classify a quaternion by its properties.",
            "Transform", "IJK",
            10
        ))
        {

        }

        public ClassifyQuaternion(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Transform> quaternion_in = inputs.AddTransform("Quaternion", "Q", "Quaternion to classify.");
            quaternion_in.Set(new Quaternion(1.0, 2.0, 3.0, 4.0).ToTransform());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Valid", "Vl", "If true, the quaternion is valid.");
            outputs.AddBoolean("Zero", "Zr", "If true, all coefficients equal zero.");
            outputs.AddBoolean("Scalar", "Sc", "If true, the scalar coefficient is non-zero, while all vector coefficients equal zero.");
            outputs.AddBoolean("Vector", "Vc", "If true, at least one of the vector coefficients is not zero.");
            outputs.AddBoolean("Unit", "Un", "If true, the quaternion has unit length.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem<Transform>(0, out Transform transform);

            // A non-quaternion transform gets false on all five outputs rather than an error, and
            // the branch returns before any conversion is attempted.
            if (!transform.IsQuaternion())
            {
                access.SetItem(0, false);
                access.SetItem(1, false);
                access.SetItem(2, false);
                access.SetItem(3, false);
                access.SetItem(4, false);
                return;
            }

            Quaternion q = transform.ToQuaternion();

            access.SetItem(0, q.IsValid);
            access.SetItem(1, q.IsZero);
            // IsScalar holds whenever B, C and D are zero, which includes the zero quaternion. The
            // extra A != 0 test keeps (0, 0, 0, 0) out, so only something like (3, 0, 0, 0)
            // reports Scalar.
            access.SetItem(2, q.IsScalar && q.A != 0);
            access.SetItem(3, q.IsVector);
            // Unit uses an absolute tolerance of 1e-12 on the length. A length of 1 + 1e-13
            // passes; 1 + 1e-9 does not.
            access.SetItem(4, Math.Abs(q.Length - 1.0) < 1e-12);
        }
    }
}
