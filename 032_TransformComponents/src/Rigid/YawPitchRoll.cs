/*
 * Builds a rotation from yaw, pitch and roll angles about the world Z, Y and X axes, and outputs
 * only the transform. There is no shape input, so the result has to be applied elsewhere.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Rigid
{
    [IoId("00000000-053a-4e60-a37f-519f4f6dc8df")]
    [Author("ObleDor")]
    public sealed class YawPitchRoll : Component
    {
        #region Constructors

        public YawPitchRoll()
          : base(new Nomen("Yaw Pitch Roll", "Create a rotation through Tait-Bryan angles, commonly known as Yaw, Pitch, and Roll.",
              "Transform", "Rigid", 3, Rank.Obscure))
        {
        }

        public YawPitchRoll(IReader reader)
          : base(reader)
        {
        }

        #endregion

        #region Component

        protected override void AddInputs(InputAdder inputs)
        {
            // The defaults of 10, 5 and 15 degrees give a small combined tilt, so changes to any
            // one angle show up on a connected preview.
            inputs.AddAngle("Yaw", "Y", "Yaw rotation about the world Z axis.", Access.Item).Set(
                Angle.FromDegrees(10.0)
            );
            inputs.AddAngle("Pitch", "P", "Pitch rotation about the world Y axis.", Access.Item).Set(
                Angle.FromDegrees(5.0)
            );
            inputs.AddAngle("Roll", "R", "Roll rotation about the world X axis.", Access.Item).Set(
                Angle.FromDegrees(15.0)
            );
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Transformation", "Tr", "Tait-Bryan angle transformation.", Access.Item);
        }

        #endregion

        protected override void Process(IDataAccess access)
        {
            // Access inputs.
            access.GetItem(0, out Angle yaw);
            access.GetItem(1, out Angle pitch);
            // The angles go to RotationZYX in radians and in yaw, pitch, roll order. Changing that
            // order changes the rotation, because turns about different axes do not commute.
            access.GetItem(2, out Angle roll);

            // Actually calculate something.
            Transform taitBryan = Transform.RotationZYX(
                yaw.Radians,
                pitch.Radians,
                roll.Radians
            );

            // Set output.
            access.SetItem(0, taitBryan);
        }
    }
}
