/*
 * Measures how far apart two quaternions are, both read from transform inputs. Process converts
 * each input with GetQuaternion and outputs RhinoCommon's Quaternion.Distance, the norm of their
 * difference.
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
    [IoId("00000000-a766-4f46-8c7b-38144a6a1f3b")]
    public sealed class QuaternionDistance : Component
    {
        public QuaternionDistance() : base(new Nomen
        (
            "Quaternion Distance",
            "Compute the norm-distance between two quaternions.",
            "Transform", "IJK",
            10
        ))
        {

        }

        public QuaternionDistance(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Transform> a = inputs.AddTransform("A", "A", "First quaternion.");
            Parameter<Transform> b = inputs.AddTransform("B", "B", "Second quaternion.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("Distance", "Ds", "Norm-distance between the two given quaternions.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetQuaternion(0, out Quaternion qa);
            access.GetQuaternion(1, out Quaternion qb);

            // The identity (1, 0, 0, 0) against I (0, 1, 0, 0) differs by (1, -1, 0, 0), giving √2
            // ≈ 1.414. q and -q, which describe the same rotation, still differ by 2 for unit q,
            // because the norm compares coefficients, not rotations.
            access.SetItem(0, Quaternion.Distance(qa, qb));
        }
    }
}
