/*
 * Computes a planar convex hull for a list of points and outputs it twice: as a closed polyline
 * through the original points, and as that polyline flattened onto the base plane. It also outputs
 * the indices of the hull points. TwoDUtil maps the points into 2D plane coordinates, and the
 * Grasshopper convex hull solver works on those. The solver's node indices are then mapped back to
 * positions in the cleaned input list before the curves are built.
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
    public class Component_ConvexHull : GH_Component
    {
        public Component_ConvexHull() : base("Convex Hull", "Hull2D", "Compute the planar, convex hull for a collection of points", "Mesh", "Triangulation") { }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points for convex hull solution", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "Pl", "Optional base plane. If no plane is provided, then the best-fit plane will be used.", GH_ParamAccess.item);
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter("Hull", "H", "Convex hull in base plane space", GH_ParamAccess.item);
            pManager.AddCurveParameter("Hull(z)", "Hz", "Convex hull in world space", GH_ParamAccess.item);
            pManager.AddIntegerParameter("Indices", "I", "Indices of points on convex hull", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<GH_Point> pts = new List<GH_Point>();
            if (DA.GetDataList(0, pts))
            {
                // Nulls are stripped before the count check, so the Indices output refers to
                // positions in the list without nulls.
                if (DA.Util_CountNullRefs(pts) > 0)
                    pts = DA.Util_RemoveNullRefs(pts);

                if (pts.Count < 2)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Insufficient points for convex diagram. You need at least two.");
                    return;
                }

                // The plane stays Unset when the optional input is empty. It is passed by
                // reference into the mapper, and the value it holds afterwards is the plane used
                // for the projection below.
                var plane = Plane.Unset;
                DA.GetData(1, ref plane);

                var xfrm = Transform.Unset;
                var xfrmInv = Transform.Unset;
                var nodes = default(Node2List);
                if (!TwoDUtil.MapPointsToPlane(pts, ref plane, ref xfrm, ref xfrmInv, ref nodes))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, TwoDUtil.LastError);
                    return;
                }

                List<int> hull = new List<int>();
                if (!ConvexHull.Solver.Compute(nodes, hull))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Convex hull could not be computed");
                    return;
                }

                // Solver indices refer to nodes. Each node's tag is used here as the index into
                // pts, so both the polyline and the Indices output use input positions.
                for (int i = 0; i < hull.Count; ++i)
                    hull[i] = nodes[hull[i]].tag;

                var poly = new Polyline();
                poly.Capacity = hull.Count;
                for (int i = 0; i < hull.Count; ++i)
                    poly.Add(pts[hull[i]].Value);
                // Closes the loop by repeating the first point. For four hull points the polyline
                // holds five, while hull keeps four indices.
                if (poly.Count > 1)
                    poly.Add(poly[0]);

                // Removes segments shorter than one hundredth of the document tolerance, such as
                // those between coincident points.
                poly.DeleteShortSegments(0.01 * DocumentTolerance());
                // Hz is assigned from the unflattened polyline, before the projection below
                // changes it.
                DA.SetData(1, poly);

                var toptXfrm = Rhino.Geometry.Transform.PlanarProjection(plane);
                poly.Transform(toptXfrm);
                DA.SetData(0, poly);

                DA.SetDataList(2, hull);
            }
        }

        public override GH_Exposure Exposure => GH_Exposure.primary;
        public override Guid ComponentGuid => new Guid("{9D0C5284-EA24-4f9f-A183-EF57FC48B5B8}");
        protected override Bitmap Icon => My.Resources.Resources.ConvexHull_24x24;
    }
}
