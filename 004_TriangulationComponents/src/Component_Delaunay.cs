/*
 * Builds a Delaunay triangulation mesh from a list of points. The points are mapped to 2D on a
 * supplied or fitted base plane and triangulated there by the Grasshopper Delaunay solver. The
 * resulting triangles are applied to the original 3D points, so the mesh follows the input
 * positions rather than lying flat in the plane.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Geometry;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace TriangulationComponents
{
    public class Component_Delaunay : GH_Component
    {
        public Component_Delaunay() : base("Delaunay Mesh", "Del", "Delaunay triangulation", "Mesh", "Triangulation") { }
        public override GH_Exposure Exposure => GH_Exposure.primary;
        protected override Bitmap Icon => My.Resources.Resources.Delaunay_24x24;
        public override Guid ComponentGuid => new Guid("{1EB4F6FF-3547-4184-BEAD-1B01E7CFD668}");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points for triangulate", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "Pl", "Optional base plane. If no plane is provided, then the best-fit plane will be used.", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddMeshParameter("Mesh", "M", "Mesh", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var pts = new List<GH_Point>();
            var plane = Plane.Unset;
            if (DA.GetDataList(0, pts))
            {
                // The plane stays Unset when not supplied, and the mapper receives it by
                // reference.
                DA.GetData(1, ref plane);

                if (DA.Util_CountNullRefs(pts) > 0)
                    pts = DA.Util_RemoveNullRefs(pts);

                // Checked after null removal. Three points is the smallest set that can form one
                // triangle.
                if (pts.Count < 3)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points for triangulation. You need at least 3.");
                    return;
                }

                var xfrm = Transform.Unset;
                var xfrmInv = Transform.Unset;
                var nodes = default(Node2List);
                if (!TwoDUtil.MapPointsToPlane(pts, ref plane, ref xfrm, ref xfrmInv, ref nodes))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, TwoDUtil.LastError);
                    return;
                }

                // The tolerance passed to the solver is one tenth of the document tolerance, e.g.
                // 0.001 for a document tolerance of 0.01.
                var faces = Grasshopper.Kernel.Geometry.Delaunay.Solver.Solve_Faces(nodes, 0.1 * DocumentTolerance());
                if (faces is null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Triangulation could not be solved");
                    return;
                }

                // An empty face list is only a warning, unlike a null result, and no mesh is
                // output.
                if (faces.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Triangulation resulted in an empty mesh");
                    return;
                }

                var msh = new Mesh();
                // Vertices are set in pts order, so face corners A, B and C are read as indices
                // into pts. Four points at the corners of a square give four vertices and two
                // triangles.
                for (int i = 0; i < pts.Count; ++i)
                    msh.Vertices.SetVertex(i, pts[i].Value);
                for (int i = 0; i < faces.Count; ++i)
                    msh.Faces.SetFace(i, faces[i].A, faces[i].B, faces[i].C);
                msh.Normals.ComputeNormals();

                DA.SetData(0, msh);
            }
        }
    }
}
