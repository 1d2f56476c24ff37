/*
 * Blends two quaternions along the arc between them, by spherical-linear interpolation, and
 * outputs the blend as a transform. Process reads both quaternion inputs and the factor t, calls
 * RhinoCommon's Quaternion.Slerp, and converts the result back. Its structure matches
 * QuaternionLerp, differing only in the interpolation call.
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
    [IoId("00000000-4240-41f2-9ace-b06c44655402")]
    public sealed class QuaternionSlerp : Component
    {
        public QuaternionSlerp() : base(new Nomen
        (
            "Quaternion Slerp",
            "Interpolate between two quaternions using spherical-linear interpolation.",
            "Transform", "IJK",
            3
        ))
        {

        }

        public QuaternionSlerp(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Transform> q1 = inputs.AddTransform("First Quaternion", "Qa", "Source quaternion.");
            Parameter<Transform> q2 = inputs.AddTransform("Second Quaternion", "Qb", "Target quaternion.");
            // t is read as a plain double and reaches Slerp without any clamping in this code.
            Parameter<double> t = inputs.AddNumber("Interpolation Factor", "t", "Spherical-linear interpolation factor.", new UiNumber(3, 0.5m, 0.0m, 1.0m));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Quaternion", "Qi", "Interpolated quaternion.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetQuaternion(0, out Quaternion q1);

            access.GetQuaternion(1, out Quaternion q2);

            access.GetItem(2, out double t);

            // With t = 0.5 between the identity and a 90° turn about Z, spherical interpolation
            // gives a 45° turn about Z, because the angle advances evenly with t.
            Quaternion q3 = Quaternion.Slerp(q1, q2, t);

            access.SetItem(0, q3.ToTransform());
        }
    }
}
