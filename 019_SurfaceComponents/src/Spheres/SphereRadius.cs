/*
 * Creates a sphere from a base plane and a radius given as a field. The field is sampled once at
 * the plane's origin, and that scalar becomes the sphere's radius.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper2.Types.Fields;
using Grasshopper2.Types.Numeric;

namespace SurfaceComponents.Spheres
{
    [IoId("00000000-1f91-4999-b83c-03309ecd79f9")]
    [Author("ObleDor")]
    public sealed class SphereRadius : Component
    {
        public SphereRadius()
            : base(new Nomen("Sphere From Radius", "Create a sphere out of a base plane and a radius.", "Surface", "Primitive", 20, (Rank)43))
        {
        }

        public SphereRadius(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPlane("Base Plane", "Pl", "Base plane for sphere.").Set(Plane.WorldXY);
            // The radius is a field rather than a plain number, so it can vary in space. Only its
            // value at the base plane origin is used.
            inputs.AddField("Radius", "Rd", "Radius for sphere.", new UiNumber(2, 1m, 0.1m, 100m));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSphere("Sphere", "Sp", "Sphere defined by plane and radius.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem<Plane>(0, out Plane pl);
            access.GetItem<Field>(1, out Field rd);

            // The plane fixes both the centre and the orientation, and the radius is the field's
            // scalar value at that centre.
            Sphere sph = new Sphere(pl, rd.ScalarAt(pl.Origin));
            access.SetItem(0, sph);
        }
    }
}
