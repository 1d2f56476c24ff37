/*
 * Meshes one isosurface of a scalar field inside a box. The field is shifted by the target value
 * so that the surface lies where the function is zero. That function, the box's bounding box and
 * two integers then go to Rhino's isosurface mesher.
 */
using System;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;
using Rhino.DocObjects;
using Grasshopper2.Types.Fields;
using Rhino.Geometry;
using Grasshopper2.Doc;

namespace VectorComponents
{
    [IoId("00000000-54AC-4448-B627-FFCCCBE682F1")]
    public sealed class FieldIsoMesh : Component
    {
        public FieldIsoMesh()
            : base(new Nomen("Field Isosurface Mesh", "Mesh an isosurface of a scalar field", "Vector", "Field", 20, Rank.Exp))
        {
        }

        public FieldIsoMesh(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddField("Field", "Fl", "Scalar Field to contour.");
            // Defaults to a 10-unit cube at the world origin, and it is not drawn in the viewport.
            inputs.AddBox("Box", "Bx", "Box volume in which to mesh").Set(new Box(Plane.WorldXY, new Interval(0, 10), new Interval(0, 10), new Interval(0, 10))).Display = ObjectDisplay.None;
            inputs.AddNumber("Value", "V", "Field value for the isosurface").Set(0);
            inputs.AddInteger("MaxSteps", "S", "Maximum number of root-finding steps to use when positioning vertices").Set(1);
            inputs.AddInteger("Resolution", "R", "Meshing resolution").Set(40);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "M", "Resulting Mesh");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Field f);
            access.GetItem(1, out Box b);
            access.GetItem(2, out double v);
            // The MaxSteps input lands in res and the Resolution input in steps, and they are then
            // passed to the mesher as steps, res.
            access.GetItem(3, out int res);
            access.GetItem(4, out int steps);

            // For example, a field value of 3 with v = 2 gives 1, while points where the field
            // equals v give 0.
            Func<Point3d, double> interp = (p) => f.ScalarAt(p) - v;
            var mesh = Rhino.Geometry.Mesh.CreateFromIsosurface(interp, b.BoundingBox, steps, res);
            access.SetItem(0, mesh);
        }
    }
}
