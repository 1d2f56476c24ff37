/*
 * Builds a shear that keeps a base plane fixed and tilts its normal by two angles, optionally
 * applying the shear to a shape. The plane normal is rotated about the plane X axis and then about
 * the Y axis to form the shear direction, which may be rescaled to unit height above the plane.
 * Transform.Shear keeps the plane's X and Y axes and maps its Z axis onto that direction. The
 * result is output as a transform and, when a shape is given, as the sheared shape.
 */
namespace TransformComponents.Linear
{
    using Grasshopper2;
    using Grasshopper2.Components;
    using Grasshopper2.UI;
    using GrasshopperIO;
    using Grasshopper2.Parameters;
    using Rhino.Geometry;
    using Grasshopper2.Types.Numeric;

    /// <summary>
    /// Shear From Angles component.
    /// </summary>
    [IoId("00000000-c3e6-43b0-a4df-9a18f12e2b5b")]
    [Author("SamT")]
    public sealed class ShearFromAngles : Component
    {
        public ShearFromAngles()
          : base(new Nomen(
              "Shear From Angles",
              "Create a shearing transformation based on X and Y angles. If an input shape is provided, it will be sheared accordingly.",
              Group.Transform,
              SubGroup.Exotic,
              1,
              Rank.Obscure))
        { }

        public ShearFromAngles(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Shape input is generic so as to upgrade to Curve, Surface and Mesh type parameters automatically.
            _ = inputs.AddGeneric("Shape", "Sh", "Optional shape to shear.", Access.Item, Requirement.MayBeMissing);
            // Points lying in this plane stay put, because the shear maps the plane's X and Y axes
            // onto themselves.
            _ = inputs.AddPlane("Plane", "Pl", "Shearing base plane. Geometry within this plane does not get transformed.", Access.Item).Set(Plane.WorldXY);
            _ = inputs.AddAngle("X Angle", "Xa", "Shearing angle around the plane X-axis.", Access.Item).Set(Angle.FromDegrees(0));
            _ = inputs.AddAngle("Y Angle", "Ya", "Shearing angle around the plane Y-axis.", Access.Item).Set(Angle.FromDegrees(30));
            _ = inputs.AddBoolean("Maintain Height", "Mh", "If true, the shearing magnitude is adjusted to maintain elevations.", Access.Item).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Shape", "Sh", "Sheared shape.", Access.Item);
            outputs.AddTransform("Transformation", "Tr", "Shearing transformation.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // Input.
            bool hasShape = access.GetIPear(0, out var pear);
            _ = access.GetItem(1, out Plane plane);
            _ = access.GetItem(2, out Angle xa);
            _ = access.GetItem(3, out Angle ya);
            _ = access.GetItem(4, out bool maintain);

            Vector3d tangent = plane.Normal;
            // The rotations apply in order, first about X and then about Y. With the defaults of 0
            // and 30 degrees, the direction leans 30 degrees from the normal about the plane Y
            // axis.
            tangent.Rotate(xa.Radians, plane.XAxis);
            tangent.Rotate(ya.Radians, plane.YAxis);

            // Maintain overall height.
            if (maintain)
            {
                // Plane.DistanceTo is signed, so length is the height of the direction's tip above
                // the plane. For a 30 degree tilt it is cos 30 ≈ 0.866, and the tangent is scaled
                // by about 1.155 to reach height 1. A tilt past 90 degrees gives a negative
                // height, and dividing by it flips the tangent back above the plane.
                double length = plane.DistanceTo(plane.Origin + tangent);

                if (System.Math.Abs(length) < 1e-12)
                    access.AddError(
                        "Parallel shearing direction.",
                        $"The angles specified by the '{access.NameIn(2)}' and '{access.NameIn(3)}' inputs create a shearing vector parallel to the shearing plane. The height of such a vector cannot be maintained.");

                else
                    tangent *= 1.0 / length;
            }

            // Calculate shear.
            var transform = Transform.Shear(plane, plane.XAxis, plane.YAxis, tangent);

            // Transform.
            access.SetItem(1, transform);
            // The transform is output even when no shape is supplied, and also after the
            // parallel-direction error, in which case it uses the unscaled tangent. The shape
            // output is set through TryTransform only when a shape was read.
            if (hasShape) access.SetPear(0, access.TryTransform(pear, transform));
        }
    }
}
