/*
 * Builds a rotation from three Euler angles taken about Z, then Y, then Z again, and outputs only
 * the transform. There is no shape input, so the result has to be applied elsewhere.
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
    [IoId("00000000-58ad-4fe5-b5d9-0b9496608320")]
    [Author("ObleDor")]
    public sealed class RotateEulerAngles : Component
    {
        #region Constructors

        public RotateEulerAngles()
          : base(new Nomen("Rotate Euler Angles", "Create a rotation through Euler angles.",
              "Transform", "Rigid", 3, Rank.Obscure))
        {
        }

        public RotateEulerAngles(IReader reader)
          : base(reader)
        {
        }

        #endregion

        #region Component

        protected override void AddInputs(InputAdder inputs)
        {
            // The defaults of 45, 90 and 0 degrees give a 45 degree turn about Z, then a quarter
            // turn about Y, with no third rotation.
            inputs.AddAngle("Alpha", "Α", "First rotation about the world Z axis.", Access.Item).Set(
                Angle.FromDegrees(45.0)
            );
            inputs.AddAngle("Beta", "Β", "Second rotation about the world Y axis.", Access.Item).Set(
                Angle.FromDegrees(90.0)
            );
            inputs.AddAngle("Gamma", "Γ", "Third rotation about the world Z axis again.", Access.Item).Set(
                Angle.FromDegrees(0.0)
            );
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Transformation", "Tr", "Euler angle transformation.", Access.Item);
        }

        #endregion

        protected override void Process(IDataAccess access)
        {
            // Access inputs.
            access.GetItem(0, out Angle alpha);
            access.GetItem(1, out Angle beta);
            // All three angles are converted to radians and passed to RotationZYZ in alpha, beta,
            // gamma order. Swapping the order changes the result, because rotations do not
            // commute.
            access.GetItem(2, out Angle gamma);

            // Actually calculate something.
            Transform eulerAngles = Transform.RotationZYZ(
                alpha.Radians,
                beta.Radians,
                gamma.Radians
            );

            // Set output.
            access.SetItem(0, eulerAngles);
        }
    }
}
