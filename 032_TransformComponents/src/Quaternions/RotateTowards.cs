using System.Linq;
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
    [IoId("00000000-426b-4ff1-ba2d-248a25eeea4b")]
    public sealed class RotateTowards : Component
    {
        public RotateTowards() : base(new Nomen
        (
            "Rotate Towards",
            "Rotate one quaternion towards another.",
            "Transform", "IJK",
            3
        ))
        {

        }

        public RotateTowards(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Transform> quaternion_a = inputs.AddTransform("Source Quaternion", "A", "Quaternion to rotate from.");
            quaternion_a.Set(Quaternion.I.ToTransform());
            Parameter<Transform> quaternion_b = inputs.AddTransform("Target Quaternion", "B", "Quaternion to rotate to.");
            quaternion_b.Set(Quaternion.K.ToTransform());
            Parameter<Angle> angle_limit = inputs.AddAngle("Angle Limitation", "L", "Maximum allowed angle.");
            // The default of 180° becomes π radians in Process. A limit of 30° instead would let
            // the result move at most 30° away from the source.
            angle_limit.Set(Angle.FromDegrees(180.0));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Quaternion", "Q", "Rotated quaternion.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetQuaternion(0, out Quaternion quaternion_a);
            access.GetQuaternion(1, out Quaternion quaternion_b);
            access.GetItem(2, out Angle angle_limit);

            // The limit goes in as radians via angle_limit.Radians. Passing degrees would let a
            // 30° limit act as 30 radians.
            Quaternion qu = Quaternion.RotateTowards(quaternion_a, quaternion_b, angle_limit.Radians);

            access.SetItem(0, qu.ToTransform());
        }
    }
}
