/*
 * Builds the control structure of surface-like input, either as a quad mesh or as a graph of
 * points and edges, and sends each result to its own output. Process reads one object and routes a
 * Box straight to box helpers; anything else goes through SurfaceBroker.CastOrConvert, whose
 * result picks the plain surface, Brep or SubD path. Surfaces are turned into NURBS and their
 * control grid is walked, with closed directions wrapped round so no seam is doubled. Brep results
 * are built face by face and joined, while SubD results come from the SubD control net.
 */
using System;
using System.Collections.Generic;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types;
using Grasshopper2.Types.Graphs;
using GrasshopperIO;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI;
using Rhino.Geometry;
using Rhino.Geometry.Collections;

namespace SurfaceComponents.Freeform
{
    [IoId("00000000-2edf-47ce-8cba-314b04068ae1"), Author("ObleDor")]
    public sealed class SurfaceControlPolytope : ModularComponent
    {
        public SurfaceControlPolytope() : base(
            new Nomen(
                name: "Surface Polytope",
                info: "Extract the control-polytope of a surface",
                chapter: "Surface", section: "Analysis",
                slot: 20, rank: Rank.Vital))
        {}

        public SurfaceControlPolytope(IReader reader) : base(reader)
        {}

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // The default is a SubD cylinder, so the component shows a result on the SubD path
            // before anything is connected.
            var dfltCyl = SubD.CreateFromCylinder(
              new Cylinder(
                new Circle(
                  Plane.WorldXY, radius: 2), height: 5), 10u, 3u,
              SubDEndCapStyle.Triangles, SubDEdgeTag.SmoothX, SubDComponentLocation.Surface);

            inputs.RegularAdder.AddSurface("Surface", "Sf", "Surface for control polytope extraction.").Set(dfltCyl);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Mesh approximation of the control polytope.", "Type", OpenColor.Yellow6);
            outputs.AddHiddenGraph("Graph", "Gr", "Graph representation of polytope nodes and edges.", "Type", OpenColor.Lime5);
        }

        protected override void Process(IDataAccess access)
        {
            // The input is read as a plain object because it may be a Box, surface, Brep or SubD,
            // and each kind is built differently.
            access.GetItem(0, out object random);

            // Each output is computed only when it is visible, so a hidden graph output costs
            // nothing.
            if (ModularOutputs.IsVisible(0)) {
                if (random is Box b) {
                    access.SetItem(0, BoxToMesh(b));
                } else {
                    // If the conversion result matches none of the three cases, output 0 gets no
                    // item.
                    switch (SurfaceBroker.CastOrConvert(random, out Surface surf, out Brep brep, out SubD subD)) {
                        case SurfaceLikeType.Surf:
                            access.SetItem(0, SurfToMesh(surf));
                            break;
                        case SurfaceLikeType.Brep:
                            access.SetItem(0, BrepToMesh(brep));
                            break;
                        case SurfaceLikeType.SubD:
                            access.SetItem(0, SubDToMesh(subD));
                            break;
                    }
                }
            }

            if (ModularOutputs.IsVisible(1)) {
                if (random is Box b) {
                    access.SetItem(1, BoxToGraph(b));
                } else {
                    // The cast is repeated here, so when both outputs are visible the input is
                    // converted twice.
                    switch (SurfaceBroker.CastOrConvert(random, out Surface surf, out Brep brep, out SubD subD)) {
                        case SurfaceLikeType.Surf:
                            access.SetItem(1, SurfToGraph(surf));
                            break;
                        case SurfaceLikeType.Brep:
                            access.SetItem(1, BrepToGraph(brep));
                            break;
                        case SurfaceLikeType.SubD:
                            access.SetItem(1, SubDToGraph(subD));
                            break;
                    }
                }
            }
        }

        private static Mesh BoxToMesh(Box box)
        {
            // One division in each direction gives a single quad per box side, matching the box's
            // eight corners.
            return Mesh.CreateFromBox(box, 1, 1, 1);
        }

        private static Mesh SurfToMesh(Surface surface)
        {
            var nrb = surface.ToNurbsSurface();
            var points = nrb.Points;

            // Despite their names, degU and degV hold the control point counts, not the degrees.
            int degU = nrb.Points.CountU,
              degV = nrb.Points.CountV,
              limitU = degU,
              limitV = degV;

            // A closed direction repeats control points at the seam. A periodic one repeats as
            // many as its degree, while a closed non-periodic one repeats just its last row. For
            // example, a periodic cubic with 10 points in U keeps limitU = 7 distinct rows.
            if (nrb.IsClosed(0)) {
                if (nrb.IsPeriodic(0))
                    limitU -= nrb.Degree(0);
                else
                    limitU -= 1;
            }

            // The local function captures limitU and limitV by reference, so it sees limitV after
            // the V adjustment below even though it is declared first. The modulo wraps the index
            // past the last row back to row 0, and X * limitV + Y matches the i-outer, j-inner
            // order in which vertices are added.
            int VIndex(int x, int v)
            {
                int X = x % limitU,
                  Y = v % limitV;

                return (X * limitV) + Y;
            }

            if (nrb.IsClosed(1)) {
                if (nrb.IsPeriodic(1))
                    limitV -= nrb.Degree(1);
                else
                    limitV -= 1;
            }

            var mesh = new Mesh();

            // Only the first limitU by limitV control points are added, so repeated seam points
            // never become vertices.
            for (int i = 0; i < limitU; ++i)
                for (int j = 0; j < limitV; ++j)
                    mesh.Vertices.Add(points.GetControlPoint(i, j).Location);

            // Closed directions get one extra strip of faces that wraps round through VIndex. With
            // limitU = 7 closed, u runs 0..6 and the last strip joins row 6 to row 0. An open
            // direction with 4 rows makes only 3 strips.
            int limitIU = nrb.IsClosed(0) ? limitU : limitU - 1,
              limitIV = nrb.IsClosed(1) ? limitV : limitV - 1;

            for (int u = 0; u < limitIU; ++u) {
                for (int v = 0; v < limitIV; ++v) {
                    // The four corners step one index in U and V, giving a quad with a consistent
                    // winding across the grid.
                    int iTL = VIndex(u, v),
                      iTR = VIndex(u + 1, v),
                      iBR = VIndex(u + 1, v + 1),
                      iBL = VIndex(u, v + 1);

                    mesh.Faces.AddFace(iTL, iTR, iBR, iBL);
                }
            }

            mesh.Normals.ComputeNormals();

            return mesh;
        }

        private static Mesh BrepToMesh(Brep brep)
        {
            Mesh mesh = new Mesh();

            // Each face's mesh is appended as is, so control points shared along Brep edges stay
            // as separate vertices.
            foreach (var f in brep.Faces) {
                Mesh m = SurfToMesh(f);

                mesh.Append(m);
            }

            return mesh;
        }

        private static Mesh SubDToMesh(SubD subd)
        {
            return Mesh.CreateFromSubDControlNet(subd);
        }

        private static Graph BoxToGraph(Box box)
        {
            var corners = box.GetCorners();
            // The index pairs assume corners 0–3 form one face and 4–7 the opposite one, with
            // corner i facing corner i + 4: four edges go round each face and four join them.
            var edges = new[] {
        (0, 1), (1, 2), (2, 3), (3, 0),
        (0, 4), (1, 5), (2, 6), (3, 7),
        (4, 5), (5, 6), (6, 7), (7, 4)
      };

            return Graph.Create(corners, edges);
        }

        private static Graph SurfToGraph(Surface surface)
        {
            var points = new List<Point3d>();
            var edges = new List<(int I, int J)>();
            var nrb = surface.ToNurbsSurface();
            var pts = nrb.Points;

            // Same control grid handling as SurfToMesh: counts, seam trimming and a wrapping index
            // function that captures limitV by reference.
            int degU = pts.CountU,
                degV = pts.CountV,
                limitU = degU,
                limitV = degV;

            if (nrb.IsClosed(0)) {
                if (nrb.IsPeriodic(0))
                    limitU -= nrb.Degree(0);
                else
                    limitU -= 1;
            }

            int Index(int x, int y)
            {
                int X = x % limitU,
                    Y = y % limitV;

                return (X * limitV) + Y;
            }

            if (nrb.IsClosed(1)) {
                if (nrb.IsPeriodic(1))
                    limitV -= nrb.Degree(1);
                else
                    limitV -= 1;
            }

            for (int i = 0; i < limitU; ++i)
                for (int j = 0; j < limitV; ++j)
                    points.Add(pts.GetControlPoint(i, j).Location);

            int limitIU = nrb.IsClosed(0) ? limitU : limitU - 1,
                limitIV = nrb.IsClosed(1) ? limitV : limitV - 1;

            // Each grid point adds at most one edge in U and one in V. The limitIU and limitIV
            // checks drop the edge past the last row of an open direction, and in a closed
            // direction that edge wraps round to row 0.
            for (int u = 0; u < limitU; ++u) {
                for (int v = 0; v < limitV; ++v) {

                    if (u < limitIU) {
                        int i0 = Index(u, v),
                            i1 = Index(u + 1, v);

                        edges.Add((i0, i1));
                    }

                    if (v < limitIV) {
                        int i0 = Index(u, v),
                            i0_ = Index(u, v + 1);

                        edges.Add((i0, i0_));
                    }
                }
            }

            return Graph.Create(points, edges);
        }

        private static Graph BrepToGraph(Brep brep)
        {
            // One graph is built per face and all are merged, so points shared by adjacent faces
            // are not joined here.
            Graph[] graphs = new Graph[brep.Faces.Count];

            for (int i = 0; i < brep.Faces.Count; i++) {
                graphs[i] = SurfToGraph(brep.Faces[i]);
            }

            return Graph.Merge(graphs);
        }

        private static Graph SubDToGraph(SubD subd)
        {
            // Collect all points in lookup-able collection before we make any edges!
            List<Point3d> points = new List<Point3d>();
            // SubD vertex Ids need not be dense or start at zero, so the map turns each Id into
            // the position of its point in the list.
            Dictionary<int, int> vertMap = new Dictionary<int, int>();

            for (var v = subd.Vertices.First; v != null; v = v.Next ) {
                vertMap.Add((int)v.Id, points.Count);

                points.Add(v.ControlNetPoint);
            }

            var edges = new List<(int I, int J)>();

            foreach (var e in subd.Edges) {
                // Hidden, deleted or damaged edges are skipped. Their end vertices still appear as
                // points, since every vertex was added above.
                if (!e.IsHidden && ! e.IsDeleted && ! e.IsDamaged) {
                    int iVf = vertMap[(int)e.VertexFrom.Id],
                        iVt = vertMap[(int)e.VertexTo.Id];

                    edges.Add((iVf, iVt));
                }
            }

            return Graph.Create(points, edges);
        }
    }
}
