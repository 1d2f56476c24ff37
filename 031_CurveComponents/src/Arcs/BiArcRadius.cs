/*
 * Joins a start point and tangent to an end point and tangent with an arc, a line and an arc of
 * one shared radius, using RhinoCommon's Curve.CreateArcLineArcBlend, and reports an error when
 * that call returns null.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Grasshopper2.Types.Shapes;
using Grasshopper2.Data.Meta;

namespace CurveComponents.Arcs
{
    [Author("Alex Marlow")]
    [IoId("00000000-fc19-4c4a-a260-feacb9343cc1")]
    public sealed class BiArcRadius : Component
    {
        public BiArcRadius() : base(new Nomen("Bi-Arc Radius", "Create a arc-line-arc curve with given arc radii.", "Curve", "Conic", 50))
        {

        }


        public BiArcRadius(IReader reader) : base(reader)
        {

        }
        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Start Point", "Pa", "Bi-arc start point.").Set(Point3d.Origin);
            inputs.AddVector("Start Tangent", "Ta", "Bi-arc start tangent.").Set(Vector3d.XAxis);
            // The default end sits 5 units along +Y with a tangent opposite the start tangent, so
            // the default curve has to turn back on itself.
            inputs.AddPoint("End Point", "Pb", "Bi-arc end point.").Set(new Point3d(0, 5, 0));
            inputs.AddVector("End Tangent", "Tb", "Bi-arc end tangent.").Set(-Vector3d.XAxis);
            // This single radius value is used for both arcs.
            inputs.AddNumber("Radii", "Rd", "Arc radii.").Set(0.5);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddCurve("Curve", "Cr", "Curve consisting of two arcs and a line segment, or a subset of the three.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Point3d pa);
            access.GetItem(1, out Vector3d ta);
            access.GetItem(2, out Point3d pb);
            access.GetItem(3, out Vector3d tb);
            access.GetItem(4, out double rd);

            var curve = Curve.CreateArcLineArcBlend(pa, ta, pb, tb, rd);

            // A null result means no blend was found for these inputs; the output is left unset
            // and an error is added instead.
            if (curve == null)
            {
                access.AddError("Unsolvable blend.", "No possible bi-arc blending solution could be found.");
                return;
            }
            else
                access.SetItem(0, curve);
        }
    }
}
