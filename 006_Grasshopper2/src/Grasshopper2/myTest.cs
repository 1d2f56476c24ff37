/*
 * Builds two small meshes and runs each through Flow.Validate and then Flow.MeshPerFaceFlow,
 * keeping no result.
 */
using System;
using Rhino.Geometry;
using static Grasshopper2.Maths;
using Grasshopper2.Types;
namespace Grasshopper2 {
    public class myTest {
        public myTest() {
            Mesh m = new Mesh();
            m.Vertices.Add(0,0,0);
            m.Vertices.Add(1,1,1);
            m.Vertices.Add(-1,1,1);
            m.Faces.AddFace(0,1,2);
            var f = Flow.MeshPerFaceFlow(Flow.Validate(m));


            var m2=Mesh.CreateFromPlane(Plane.WorldXY, new Interval(0,Math.Sqrt(2)),new Interval(0,1),2,2);
            // A 45° turn about the Y axis tilts the plane, so the edge at x = √2 ends up at (1, y,
            // -1).
            m2.Transform(Transform.Rotation(Math.PI/4,Plane.WorldXY.YAxis,Plane.WorldXY.Origin));
            var f2 = Flow.MeshPerFaceFlow(Flow.Validate(m2));
            
        }
        

    }
}
