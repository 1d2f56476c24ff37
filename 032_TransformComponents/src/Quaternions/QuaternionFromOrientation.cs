/*
 * Computes the quaternion that rotates one plane's orientation onto another's and outputs it as a
 * transform. Process reads both planes and hands them to RhinoCommon's Quaternion.Rotation(Plane,
 * Plane). A quaternion carries rotation only, so any difference between the plane origins cannot
 * appear in the result.
 */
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
using Grasshopper2.Data;

namespace TransformComponents.Quaternions
{
    [Author("ObleDor")]
    [IoId("00000000-0d7e-46bc-a0da-35adb527963b")]
    public sealed class QuaternionFromOrientation : Component
    {
        public QuaternionFromOrientation() : base(new Nomen
        (
            "Quaternion From Orientation",
            "Create the quaternion needed to rotate from a source to a target plane.",
            "Transform", "IJK",
            1
        ))
        {

        }

        public QuaternionFromOrientation(IReader reader) : base(reader)
        {

        }

        protected override void AddInputs(InputAdder inputs)
        {
            Parameter<Plane> pln_a = inputs.AddPlane("Source Plane", "Pa", "Orientation source plane.");
            pln_a.Set(Plane.WorldXY);
            Parameter<Plane> pln_b = inputs.AddPlane("Target Plane", "Pb", "Orientation target plane.");
            // The default target passes through the origin and is normal to (1, 1, 1). With World
            // XY as the source, the default output tilts Z toward that diagonal.
            pln_b.Set(new Plane(Point3d.Origin, new Vector3d(1.0, 1.0, 1.0)));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddTransform("Quaternion", "Q", "Quaternion encoding the rotation from A to B.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Plane source);
            access.GetItem(1, out Plane target);

            // The source plane comes first; swapping the two planes would give the reverse
            // rotation.
            Quaternion q = Quaternion.Rotation(source, target);
            access.SetItem(0, q.ToTransform());
        }
    }
}
