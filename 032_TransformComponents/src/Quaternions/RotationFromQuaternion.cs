/*
 * Splits a quaternion into the axis and angle of the rotation it represents. Process converts the
 * transform input and asks RhinoCommon's GetRotation for the angle in radians and the axis. On
 * failure it raises an error and returns with no outputs set. On success the axis is emitted with
 * display metadata anchoring it at the world origin, and the angle is converted to degrees. The
 * default input is a 45° turn about Z, so the component reports the Z axis and 45°.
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
using Grasshopper2.Data.Meta;

namespace TransformComponents.Quaternions
{
    [Author("ObleDor")]
    [IoId("00000000-f3c4-46fd-b031-f6afa31eb7e6")]
    public sealed class RotationFromQuaternion : Component
    {
        public RotationFromQuaternion() : base(new Nomen
        (
                "Rotation From Quaternion",
                "Convert a quaternion into an equivalent axial rotation.",
                "Transform", "IJK",
                10, Rank.Vital
        ))
        {

        }

        public RotationFromQuaternion(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            // This default is built from π/4 radians about the Z axis, converted to a transform so
            // it fits the transform input.
            Transform rot = Quaternion.Rotation(Math.PI/4.0, Vector3d.ZAxis).ToTransform();

            Parameter<Transform> quaternion = inputs.AddTransform("Quaternion", "Q", "Quaternion to analyse.");
            quaternion.Set(rot);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddVector("Axis", "Ax", "Rotation axis, anchored at the world origin.");
            outputs.AddAngle("Angle", "An", "Rotation angle.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetQuaternion(0, out Quaternion quaternion);

            if (!quaternion.GetRotation(out double radians, out Vector3d axis))
            {
                access.AddError("Non-rotational quaternion.", $"The '{access.NameIn(0)}' input contains a non-rotational quaternion whose axis and angle cannot be resolved.");
                return;
            }

            // The anchor metadata places the drawn axis vector at the world origin. Wrapping the
            // axis in a Pear keeps the value and its metadata together for SetPear.
            MetaData md = MetaData.Empty.Add(StandardNames.Display.Anchor, Point3d.Origin);
            Pear<Vector3d> vector = Pear<Vector3d>.Create(axis, md);

            access.SetPear(0, vector);
            // The conversion is radians × 180/π, so π/4 gives 45 and becomes
            // Angle.FromDegrees(45).
            access.SetItem(1, Angle.FromDegrees(180.0/Math.PI * radians));
        }
    }
}
