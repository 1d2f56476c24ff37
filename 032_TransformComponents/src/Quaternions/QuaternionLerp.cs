/*
 * Blends two quaternions by linear interpolation and outputs the result as a transform. Process
 * reads both quaternion inputs and the factor t, calls RhinoCommon's Quaternion.Lerp, and converts
 * the blend back to a transform. Neither quaternion input sets a default value.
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
    [IoId("00000000-1874-4af6-b79c-3c15a200585d")]
    public sealed class QuaternionLerp : Component
    {
        public QuaternionLerp() : base(new Nomen
        (
         "Quaternion Lerp",
         "Interpolate between two quaternions using linear interpolation.",
         "Transform", "IJK",
            3
        ))
        {

        }

        public QuaternionLerp(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Transform> q1 = inputs.AddTransform("First Quaternion", "Qa", "Source quaternion.");
            Parameter<Transform> q2 = inputs.AddTransform("Second Quaternion", "Qb", "Target quaternion.");
            // The UiNumber settings give the factor's widget the values 3, 0.5, 0.0 and 1.0.
            // Process itself does not clamp t before passing it to Lerp.
            Parameter<double> t = inputs.AddNumber("Interpolation Factor", "t", "Linear interpolation factor.", new UiNumber(3, 0.5m, 0.0m, 1.0m));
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

            // A t of 0 leans fully to the first quaternion and a t of 1 to the second; 0.5 sits
            // between them.
            Quaternion q3 = Quaternion.Lerp(q1, q2, t);

            access.SetItem(0, q3.ToTransform());
        }
    }
}
