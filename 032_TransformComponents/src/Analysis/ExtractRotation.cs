/*
 * Extracts the pivot, axis and angle of the rotation contained in a transform. The transform must
 * decompose as rigid at tolerance 0.0001, and its linear part is turned into a quaternion that
 * supplies the angle and axis. The pivot is found separately by applying the transform twice to a
 * sample point and taking the centre of the circle through the three positions. Each failing stage
 * adds its own error and returns before any output is set.
 */
namespace TransformComponents.Analysis
{
    using GrasshopperIO;
    using Rhino.Geometry;
    using Grasshopper2;
    using Grasshopper2.Components;
    using Grasshopper2.UI;
    using Grasshopper2.Parameters;
    using Grasshopper2.Types.Numeric;
    using Grasshopper2.Data;
    using Grasshopper2.Data.Meta;

    /// <summary>
    /// Extract Rotation component.
    /// </summary>
    [IoId("00000000-4dcc-4368-bdec-68e9bbf64efd")]
    [Author("SamT")]
    public sealed class ExtractRotation : Component
    {
        public ExtractRotation()
          : base(new Nomen(
              "Extract Rotation",
              "Extract the axis and the angle of a rotational transformation.",
              Group.Transform,
              SubGroup.Analysis,
              9,
              Rank.Obscure))
        { }

        public ExtractRotation(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs) => inputs.AddTransform("Rotation", "Rt", "Transformation to operate on.");

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Pivot", "Pi", "Pivot of rotational transformation.");
            outputs.AddVector("Axis", "Ax", "Axis of rotational transformation.");
            outputs.AddAngle("Angle", "An", "Angle of rotational transformation.");
        }

        protected override void Process(IDataAccess access)
        {
            // Input.
            _ = access.GetTransform(0, out var transform);

            // Analysis.
            if (transform.DecomposeRigid(out _, out var linear, 0.0001) != TransformRigidType.Rigid)
            {
                // Only TransformRigidType.Rigid passes, so a rigid motion that includes a
                // reflection stops here before the quaternion step.
                access.AddError(
                    "Non-rigid transformation.",
                    $"The '{access.NameIn(0)}' input contains a non-rigid transformation whose rotational aspects cannot be analysed.");

                return;
            }

            // Extract quaternion from linear transform.
            if (!linear.GetQuaternion(out var quaternion))
            {
                access.AddError(
                    "Non-rotational transformation.",
                    $"The '{access.NameIn(0)}' input contains a transformation which cannot be converted into a quaternion.");

                return;
            }

            // Extract rotation information from quaternion.
            if (!quaternion.GetRotation(out double angle, out Vector3d axis))
            {
                access.AddError(
                    "Invalid transformation.",
                    $"The '{access.NameIn(0)}' input contains an invalid rotation.");

                return;
            }

            // Pick three points to form circle.
            var a = Point3d.Origin;
            // The origin is transformed, then its image is transformed again, giving three
            // successive positions along the rotation's path.
            var b = a;
            b.Transform(transform);
            var c = b;
            c.Transform(transform);

            // If the origin moves less than 1 unit, for example because it lies on or near the
            // axis, its three positions would be too close together to define a circle, so the
            // sample point (10,10,10) is used instead.
            if (a.DistanceTo(b) < 1.0)
            {
                a = new Point3d(10, 10, 10);
                b = a;
                b.Transform(transform);
                c = b;
                c.Transform(transform);
            }

            // For a 90 degree counterclockwise turn about a vertical axis through (5,0,0), the
            // origin maps to (5,-5,0) and then to (10,0,0). The circle through these three points
            // is centred at (5,0,0).
            var circle = new Circle(a, b, c);
            // For a half-turn the third point returns onto the first, so the pivot lies midway between the first two.
            var center = circle.IsValid ? circle.Center : (a + b) * 0.5;
            // The axis vector is wrapped in a pear whose metadata carries the pivot as its display
            // anchor, so the axis is output together with that anchor.
            var axisPear = Garden.Pear(axis, MetaData.Empty.Add(StandardNames.Display.Anchor, center));

            // Output.
            access.SetItem(0, center);
            access.SetPear(1, axisPear);
            // The quaternion angle is in radians and is wrapped into an Angle for output.
            access.SetItem(2, Angle.FromRadians(angle));
        }
    }
}
