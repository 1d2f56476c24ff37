/*
 * Reads one transform and reports its yaw, pitch and roll as three angle outputs. Process pulls
 * the transform from input 0 and asks RhinoCommon's GetYawPitchRoll for the three angles in
 * radians. It then converts each angle to degrees and wraps it as an Angle. When the angles cannot
 * be measured, the component raises a warning and emits zero for all three, so downstream data
 * still gets one item per output.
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

namespace TransformComponents.Analysis
{
    [Author("ObleDor")]
    [IoId("00000000-9106-4068-b27c-2141e7d66f83")]
    public sealed class ExtractYawPitchRoll : Component
    {
        public ExtractYawPitchRoll() : base(new Nomen
        (
            "Extract Yaw-Pitch-Roll",
            "Extract the yaw, pitch and roll angles of a transformation.",
             "Transform",
            "Analysis",
            9
        ))
        {

        }

        public ExtractYawPitchRoll(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Transform> transformation_in = inputs.AddTransform("Transformation", "Tr", "Transformation to operate on.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddAngle("Yaw", "Y", "Yaw rotation embedded in the transformation.");
            outputs.AddAngle("Pitch", "P", "Pitch rotation embedded in the transformation.");
            outputs.AddAngle("Roll", "R", "Roll rotation embedded in the transformation.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem<Transform>(0, out Transform transformation);

            if (transformation.IsQuaternion())
            {
                Quaternion quaternion = transformation.ToQuaternion();

                return;
            }


            // GetYawPitchRoll fills yaw, pitch and roll in radians and returns false when the
            // matrix is not a rotation. The zeros below then overwrite whatever it wrote, so all
            // three outputs stay defined.
            if (!transformation.GetYawPitchRoll(out double yaw, out double pitch, out double roll))
            {
                access.AddWarning("Non-rotational transform.", $"The '{access.NameIn(0)}' input contained a transformation whose angles could not be measured.");

                yaw = 0.0;
                pitch = 0.0;
                roll = 0.0;
            }

            // Converts radians to degrees before Angle.FromDegrees. A yaw of π/2 gives π/2 × 180/π
            // = 90, so the Yaw output reads 90°.
            access.SetItem(0, (object)Angle.FromDegrees(yaw * (180.0/Math.PI)));
            access.SetItem(1, (object)Angle.FromDegrees(pitch * (180.0/Math.PI)));
            access.SetItem(2, (object)Angle.FromDegrees(roll * (180.0/Math.PI)));
        }
    }
}
