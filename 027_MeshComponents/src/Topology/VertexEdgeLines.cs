/*
 * Returns the topology edges that meet at one mesh vertex, as lines and as edge indices, walked in
 * order around the vertex through its adjacent faces. SortedVertexEdges builds that order from
 * face corner adjacency. Process then converts the edges to lines, flips each line to point away
 * from or toward the vertex, and optionally reverses the whole sequence.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace MeshComponents.Topology
{
    [Author("ObleDor")]
    [IoId("00000000-4274-44d8-99c8-997025540a6e")]
    public sealed class VertexEdgeLines : Component
    {
        public VertexEdgeLines() : base(new Nomen("Vertex Edge Lines", "Get all the edge lines that start or terminate at a given vertex index.", "Mesh", "Topology", 40, Rank.Normal)) { }
        public VertexEdgeLines(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to examine.", requirement: Requirement.MustExist).Set(Mesh.CreateFromPlane(Plane.WorldXY, new(-2, 2), new(-2, 2), 4, 4));
            inputs.AddInteger("Vertex Index", "Vi", "Index of vertex for edge search.", requirement: Requirement.MustExist).Set(0);
            inputs.AddEnum("Edge Order", "Eo", "Ordering of the edges.", EdgeOrder.Clockwise);
            inputs.AddEnum("Edge Direction", "Ed", "Direction of the edges.", EdgeDirection.Expanding);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddLine("Lines", "Ls", "Edge lines surrounding the chosen vertex.");
            outputs.AddInteger("Indices", "Ix", "Indices of the edges.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out int vi);
            access.GetItem(2, out EdgeOrder order);
            access.GetItem(3, out EdgeDirection direction);

            // The vertex index is checked against 0 to Vertices.Count - 1 before it is used for
            // any lookup.
            access.VerifyDomain(vi, (0, mesh.Vertices.Count - 1), "vertex index");

            var ti = mesh.TopologyVertices.TopologyVertexIndex(vi);
            var ei = SortedVertexEdges(mesh, ti);

            var lines = new List<Line>();
            var indices = new List<int>();
            foreach (var i in ei)
            {
                lines.Add(mesh.TopologyEdges.EdgeLine(i));
                indices.Add(i);
            }

            var point = mesh.Vertices.Point3dAt(vi);
            // Expanding makes From the end closer to the vertex. A line whose two ends are equally
            // distant is left unchanged.
            switch (direction)
            {
                case EdgeDirection.Expanding:
                    for (int i = 0; i < lines.Count; ++i)
                    {
                        var line = lines[i];
                        if (line.From.DistanceTo(point) > line.To.DistanceTo(point))
                            lines[i] = new(line.To, line.From);
                    }
                    break;

                // Converging does the opposite and makes From the farther end, so each line points
                // at the vertex.
                case EdgeDirection.Converging:
                    for (int i = 0; i < lines.Count; ++i)
                    {
                        var line = lines[i];
                        if (line.From.DistanceTo(point) < line.To.DistanceTo(point))
                            lines[i] = new(line.To, line.From);
                    }
                    break;
            }

            // Lines and indices are reversed together, so position i in each list still refers to
            // the same edge. The reversal inverts whatever order SortedVertexEdges produced.
            if (order == EdgeOrder.AntiClockwise)
            {
                lines.Reverse();
                indices.Reverse();
            }

            access.SetTwig(0, Garden.TwigFromList(lines));
            access.SetTwig(1, Garden.TwigFromList(indices));
        }

        /// <summary>
        /// Orders the topology edges at a vertex by linking, for each adjacent face, the edge to
        /// the vertex's next corner with the edge to its previous corner, and then walking those
        /// links.
        /// </summary>
        private static int[] SortedVertexEdges(Mesh mesh, int topologyVertex)
        {
            var ei = mesh.TopologyVertices.ConnectedEdges(topologyVertex);
            if (ei == null) return Array.Empty<int>();

            // With zero or one edge there is nothing to order.
            if (ei.Length < 2) return ei;

            var count = ei.Length;
            var origins = new HashSet<int>();

            // Get holds of the topology vertices at the other ends
            // of the edges that we are working at right now.
            var otherTopVerts = new int[count];
            for (int i = 0; i < count; i++)
            {
                var pair = mesh.TopologyEdges.GetTopologyVertices(ei[i]);
                otherTopVerts[i] = pair.I == topologyVertex ? pair.J : pair.I;
            }

            // circulation[j] = k means edge k follows edge j in the walk, and -1 means no edge
            // follows.
            var circulation = ArrayEx.Create(-1, count);

            foreach (var fi in mesh.TopologyVertices.ConnectedFaces(topologyVertex))
            {
                var htvs = mesh.Faces.GetTopologicalVertices(fi);

                var f = mesh.Faces[fi];
                var vcount = f.IsTriangle ? 3 : 4;

                var index = Array.IndexOf(htvs, topologyVertex);
                if (index < 0) continue;

                // j is the edge reaching the corner after the vertex in the face, and k the edge
                // reaching the corner before it. A link is recorded only if both edges are found
                // among the vertex's edges.
                var j = Array.IndexOf(otherTopVerts, htvs[(index + 1) % vcount]);
                var k = Array.IndexOf(otherTopVerts, htvs[(index + vcount - 1) % vcount]);

                if (j >= 0 && k >= 0)
                {
                    circulation[j] = k;
                    origins.Add(k);
                }
            }

            // The walk starts at an edge that has a successor but is nobody's successor, which is
            // the open end of a fan at a boundary vertex. For an interior vertex every linked edge
            // is someone's successor, so the walk starts at edge 0.
            var first = 0;
            for (int i = 0; i < count; ++i)
                if (circulation[i] >= 0 && !origins.Contains(i))
                {
                    first = i;
                    break;
                }

            var ordered = new int[count];
            var visited = new bool[count];
            var z = 0;

            // Example: a boundary vertex of a grid with edges a, b and c and two faces gives a→b
            // and b→c. The start is a, and the walk yields a, b, c before stopping at c's -1. At
            // an interior vertex the links form a cycle, and the visited flag ends the walk.
            for (var vi = first; vi >= 0 && !visited[vi]; vi = circulation[vi])
            {
                visited[vi] = true;
                ordered[z++] = ei[vi];
            }

            // Edges the walk never reached are appended in their original order, so each edge
            // appears exactly once.
            for (int i = 0; i < count; ++i)
            {
                if (!visited[i]) ordered[z++] = ei[i];
            }

            return ordered;
        }
    }
}
