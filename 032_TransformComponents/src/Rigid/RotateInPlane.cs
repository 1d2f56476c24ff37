/*
 * Builds a rotation by an angle about a plane's normal through the plane's origin, and outputs it.
 * When a shape is supplied, it is rotated by the same transform. Unlike the other rotations here,
 * there is no separate axis check, because the axis comes straight from the plane.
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
    [IoId("00000000-ced2-4fec-9ead-2528c3eb6799")]
    [Author("ObleDor")]
    public sealed class RotateInPlane : Component
    {
        #region Constructors

        public RotateInPlane()
          : base(new Nomen("Rotate In Plane", "Create a rotation around the origin and the normal axis of a plane. If an input shape is provided, it will be rotated accordingly.",
              "Transform", "Rigid", 2, Rank.Obscure))
        {
        }

        public RotateInPlane(IReader reader)
          : base(reader)
        {
        }

        #endregion

        #region Component

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Shape", "Sh", "Optional shape to rotate.", Access.Item, Requirement.MayBeMissing);
            // Defaults to the world XY plane, whose normal is +Z. With the 90 degree default, a
            // point at (1,0,0) rotates to (0,1,0).
            inputs.AddPlane("Plane", "Pl", "Rotation plane.", Access.Item).Set(
                Plane.WorldXY
            );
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
            access.GetItem(1, out Plane plane);
            // Only the plane's origin and normal are used, so its in-plane X and Y axes have no
            // effect on the result.
            access.GetItem(2, out Angle angle);

            // Actually calculate something.
            Transform rotate = Transform.Rotation(angle.Radians, plane.Normal, plane.Origin);

            // Set output.
            access.SetItem(1, rotate);

            // Transform input.
            if (hasShape)
            {
                // The transform output is written before this, so it is filled even when no shape
                // is given.
                IPear material = access.TryTransform(shape, rotate);
                access.SetPear(0, material);
            }
        }
    }
}
