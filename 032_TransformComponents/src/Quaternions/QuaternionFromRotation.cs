/*
 * Converts an axis and an angle into the equivalent rotation quaternion, output as a transform.
 * Process reads the axis vector and the Angle, converts the angle to radians, and calls
 * RhinoCommon's Quaternion.Rotation.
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
    [IoId("00000000-cd0f-4406-8849-17cf2c1c1da9")]
    public sealed class QuaternionFromRotation : Component
    {
        public QuaternionFromRotation() : base(new Nomen
        (
                "Quaternion From Rotation",
                "Convert an axial rotation into an equivalent quaternion.",
                "Transform", "IJK",
                1, Rank.Vital
        ))
        {

        }

        public QuaternionFromRotation(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Vector3d> axis = inputs.AddVector("Axis", "Ax", "Rotation axis.");
            axis.Set(Vector3d.ZAxis);
            Parameter<Angle> angle = inputs.AddAngle("Angle", "An", "Angle of rotation.");
            angle.Set(Angle.FromDegrees(45.0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Quaternion", "Q", "Resulting quaternion.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Vector3d axis);
            access.GetItem(1, out Angle angle);

            // Rotation takes the angle in radians first and the axis second. The default of 45°
            // about Z gives A = cos 22.5° ≈ 0.924 and D = sin 22.5° ≈ 0.383, with B and C zero,
            // because a rotation quaternion stores half the angle.
            access.SetItem(0, Quaternion.Rotation(angle.Radians, axis).ToTransform());
        }
    }
}
