/*
 * Makes a flat surface from a triangle in one of two ways. The Trimmed method gives a Brep bounded
 * by the three corners. The other method gives an untrimmed NURBS surface built from the same
 * three corners.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace SurfaceComponents.Planes
{
    [IoId("00000000-2407-47be-a43c-bee1488bba80")]
    [Author("ObleDor")]
    public sealed class SurfaceFromTriangle : Component
    {
        public SurfaceFromTriangle()
            : base(new Nomen("Surface From Triangle", "Create a surface from a bounding triangle.", "Surface", "Primitive", 0, (Rank)10))
        {
        }

        public SurfaceFromTriangle(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default triangle lies in the world XY plane with corners (-1,-1), (1,-1) and
            // (0,1).
            inputs.AddTriangle("Boundary", "Bd", "Bounding triangle.").Set(new Triangle(new Point3d(-1, -1, 0), new Point3d(1, -1, 0), new Point3d(0, 1, 0)));
            inputs.AddEnum<TriangleFillMethod>("Method", "Mt", "Triangle fill method.", TriangleFillMethod.Trimmed);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSurface("Surface", "Sf", "Planar surface with triangular boundary.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Triangle triangle);
            access.GetItem(1, out TriangleFillMethod method);

            // Any method other than Trimmed takes the NURBS branch.
            if (method == TriangleFillMethod.Trimmed)
                access.SetItem(0, Brep.CreateFromCornerPoints(triangle.A, triangle.B, triangle.C, 1e-12)); // Tolerance just to turn any input triangle to the planar brep.
            else
                access.SetItem(0, NurbsSurface.CreateFromCorners(triangle.A, triangle.B, triangle.C));
        }
    }
}
