/*
 * Computes a 3D convex hull mesh with Rhino's Mesh.CreateConvexHull3D and lists the point indices
 * used by its faces. It follows the task-capable component pattern: in the pre-solve pass each set
 * of input points is handed to a background task. In the following solve pass the finished results
 * are collected and written to the outputs. When no queued result is found, the hull is computed
 * on the spot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace TriangulationComponents
{
    public sealed class Component_ConvexHull3D : GH_TaskCapableComponent<(Mesh Hull, int[][] Indices)>
    {
        public class Results
        {
            public Mesh Hull;
            public int[][] Indices;
        }

        public Component_ConvexHull3D() : base("Convex Hull 3D", "Hull3D", "Compute the non planar, convex hull for a collection of points", "Mesh", "Triangulation") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points for convex hull solution", GH_ParamAccess.list);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Hull", "H", "Convex hull in world coordinates space", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Indices", "I", "Indices of points on convex hull", GH_ParamAccess.list);
        }

        (Mesh Hull, int[][] Indices) Compute(IGH_DataAccess DA, List<GH_Point> points, double tolerance, double angleTolerance)
        {
            // OfType drops null entries, so only real points reach the hull builder.
            int[][] faces = null;
            var ghpts = points.OfType<GH_Point>();
            var meshResult = Mesh.CreateConvexHull3D(ghpts.Select(x => x.Value), out faces, tolerance, angleTolerance);
            if (meshResult is null)
            {
                // The message is chosen only after failure. With fewer than four non-null points
                // the hull cannot enclose a volume; otherwise the failure is reported generically.
                if (points.Count - DA.Util_CountNullRefs(points) < 4)
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points for convex diagram. You need at least four.");
                else
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Convex hull could not be computed");
            }
            else
            {
                // Drops vertices that no face refers to, then computes vertex normals.
                meshResult.Vertices.CullUnused();
                meshResult.Normals.ComputeNormals();
            }

            return (meshResult, faces);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Tolerances are read here on the calling thread and passed into Compute as values.
            double tolerance = GH_Component.DocumentTolerance();
            double angleTolerance = GH_Component.DocumentAngleTolerance();

            if (InPreSolve)
            {
                var points = new List<GH_Point>();
                if (DA.GetDataList(0, points))
                {
                    // The task is stored in TaskList, and its result is retrieved by
                    // GetSolveResults in the later solve pass.
                    Task<(Mesh Hull, int[][] Indices)> task = Task.Run(() => Compute(DA, points, tolerance, angleTolerance), CancelToken);
                    TaskList.Add(task);
                    return;
                }
            }
            else
            {
                // Falls back to a direct, synchronous computation when no task result is available
                // for this iteration.
                if(!GetSolveResults(DA, out (Mesh Hull, int[][] Indices) results))
                {
                    var pts = new List<GH_Point>();
                    if (DA.GetDataList(0, pts))
                        results = Compute(DA, pts, tolerance, angleTolerance);
                    else
                        return;
                }

                DA.SetData(0, results.Hull);
                // Flattens the face index arrays and removes repeats. For example, faces {0,1,2}
                // and {0,2,3} yield 0, 1, 2, 3.
                if (results.Indices != null)
                    DA.SetDataList(1, results.Indices.SelectMany(x => x.Select(y => y)).Distinct());
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary | GH_Exposure.obscure;
        public override Guid ComponentGuid => new Guid("{1FAF27BA-663C-47C9-AFC0-E476DB3479E3}");
        protected override Bitmap Icon => My.Resources.Resources.ConvexHull3D_24x24;
    }
}
