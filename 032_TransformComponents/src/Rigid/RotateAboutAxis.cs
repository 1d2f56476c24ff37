/*
 * Builds a rotation by an angle about an axis through an origin point and outputs it, applying it
 * to a shape too when one is given. The axis comes from a field sampled at the origin, so a
 * spatially varying field takes its direction there.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace TransformComponents.Rigid
{
    [IoId("00000000-13ff-4ddb-be41-84d081ca953e")]
    [Author("ObleDor")]
    public sealed class RotateAboutAxis : Component
    {
        #region Constructors

        public RotateAboutAxis()
          : base(new Nomen("Rotate About Axis", "Create a rotation around an origin point and an axis direction. If an input shape is provided, it will be rotated accordingly.",
              "Transform", "Rigid", 2, Rank.Important))
        {
        }

        public RotateAboutAxis(IReader reader)
          : base(reader)
        {
        }

        #endregion

        #region Component

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to rotate.", Access.Item, Requirement.MayBeMissing);
            inputs.AddPoint("Origin", "Pt", "Rotation origin point.", Access.Item).Set(
                Point3d.Origin
            );
            inputs.AddField("Axis", "Ax", "Axis direction at origin.", Access.Item).Set(
                Vector3d.ZAxis
            );
            // Defaults to 90 degrees. The angle reaches Rhino in radians, so 90 degrees becomes
            // about 1.5708.
            inputs.AddAngle("Angle", "An", "Rotational angle. Positive angles cause a counter-clockwise rotation.", Access.Item).Set(
                Angle.FromDegrees(90.0)
            );
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shape", "Sh", "Rotated shape.", Access.Item);
            outputs.AddTransform("Transformation", "Tr", "Rotation transformation.", Access.Item);
        }

        #endregion

        protected override void Process(IDataAccess access)
        {
            // Grab shape input.
            bool hasShape = access.GetIPear(0, out IPear shape);

            // Access inputs.
            access.GetItem(1, out Point3d origin);
            // The axis is a field and is turned into a vector by sampling it at the origin below.
            access.GetItem(2, out Field dir);
            access.GetItem(3, out Angle angle);

            // Axis vector at point
            var vector = dir.VectorAt(origin);

            // Verify vector.
            access.VerifyNonZeroVector(vector, "axis vector");

            // Actually calculate something.
            Transform rotate = Transform.Rotation(angle.Radians, vector, origin);

            // Set output.
            access.SetItem(1, rotate);

            // Transform input.
            if (hasShape)
            {
                // The transform output is written before this, so it exists whether or not a shape
                // is given. With the default Z axis and 90 degrees, a point at (1,0,0) ends at
                // (0,1,0).
                IPear material = access.TryTransform(shape, rotate);
                access.SetPear(0, material);
            }
        }
    }
}
