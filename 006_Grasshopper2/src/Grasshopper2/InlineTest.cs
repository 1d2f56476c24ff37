/*
 * Builds two small meshes when constructed and runs each through Maths.Flow.Validate and then
 * MeshPerFaceFlow, discarding the results: a single triangle first, then a tilted 2-by-2 grid.
 */
using System;
using Rhino.Geometry;

namespace Grasshopper2 {
    public class InlineTest {
        public InlineTest() {
            var mesh = new Mesh();
            mesh.Vertices.Add(new Point3d(0, 0, 0));
            mesh.Vertices.Add(new Point3d(1, 1, 1));
            mesh.Vertices.Add(new Point3d(-1, 1, 1));
            mesh.Faces.AddFace(new MeshFace(0, 1, 2));
            Maths.Flow.MeshPerFaceFlow(Maths.Flow.Validate(mesh, false), null);

            // Rotating this √2-by-1 plane by π/4 about world Y gives its long side a unit run in
            // both X and Z.
            var mesh2 = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0, Math.Sqrt(2)), new Interval(0, 1), 2, 2);
            mesh2.Transform(Transform.Rotation(Math.PI / 4, Plane.WorldXY.YAxis, Plane.WorldXY.Origin));
            Maths.Flow.MeshPerFaceFlow(Maths.Flow.Validate(mesh2, false), null);
        }
    }
}
