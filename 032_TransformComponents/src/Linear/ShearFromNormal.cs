/*
 * Builds a shear that keeps a base plane fixed and sends the plane's normal direction onto a
 * vector sampled from a field, optionally applying the shear to a shape. The field is read once at
 * the plane origin, so a varying field contributes a single vector per run. The transform is
 * always output, and the shape output is set only when a shape is supplied.
 */
namespace TransformComponents.Linear
{
    using Grasshopper2;
    using Grasshopper2.Components;
    using Grasshopper2.UI;
    using GrasshopperIO;
    using Grasshopper2.Parameters;
    using Rhino.Geometry;
    using Grasshopper2.Types.Fields;

    /// <summary>
    /// Shear From Normal component.
    /// </summary>
    [IoId("00000000-eb95-470e-b7b1-c1378f720bdb")]
    [Author("SamT")]
    public sealed class ShearFromNormal : Component
    {
        public ShearFromNormal()
          : base(new Nomen(
              "Shear From Normal",
              "Creating a shearing transformation towards a custom direction. If an input shape is provided, it will be sheared accordingly.",
              Group.Transform,
              SubGroup.Exotic,
              1,
              Rank.Obscure))
        { }

        public ShearFromNormal(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Shape input is generic so as to upgrade to Curve, Surface and Mesh type parameters automatically.
            _ = inputs.AddGeneric("Shape", "Sh", "Optional shape to shear.", Access.Item, Requirement.MayBeMissing);
            _ = inputs.AddPlane("Plane", "Pl", "Shearing base plane. Geometry within this plane does not get transformed.", Access.Item).Set(Plane.WorldXY);
            // The default field is built from the constant vector (0.5, 0.5, 1).
            _ = inputs.AddField("Vector", "Vc", "Shearing direction.", Access.Item).Set((Field)new Vector3d(0.5, 0.5, 1));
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
            _ = access.GetItem(2, out Field field);
            // The vector is not normalised, so its length sets how heights scale. With WorldXY and
            // the default vector, (0,0,1) goes to (0.5,0.5,1) and (0,0,2) goes to (1,1,2). A
            // vector of (0,0,2) would double all heights.
            var tangent = field.VectorAt(plane.Origin);

            // Calculate shear.
            var transform = Transform.Shear(plane, plane.XAxis, plane.YAxis, tangent);

            // Transform.
            access.SetItem(1, transform);
            if (hasShape) access.SetPear(0, access.TryTransform(pear, transform));
        }
    }
}
