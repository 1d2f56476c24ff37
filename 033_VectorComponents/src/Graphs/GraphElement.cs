/*
 * Looks up nodes and edges of a graph by index and returns their geometry: a point for each node,
 * a line for each edge between its two nodes, and whether each edge is two-way. Both index inputs
 * default to 0 and may be missing; a missing input becomes an empty twig and gives empty outputs.
 * Each output keeps one slot per input index and leaves the slot empty for null or out-of-range
 * entries, so results stay aligned with the indices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Graphs;
using GrasshopperIO;
using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId("00000000-76cb-4456-8f3d-0be7101011ec")]
    [Author("ObleDor")]
    public sealed class GraphElement : Component
    {
        public GraphElement()
          : base(new Grasshopper2.UI.Nomen("Graph Elements",
                                           "Retrieve nodes and edges from a graph by index.",
                                           "Mesh", "Graph", 200, Grasshopper2.UI.Rank.Normal))
        { }

        public GraphElement(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            _ = inputs.AddGraph("Graph", "Gf", "Graph to examine.", Access.Item);
            _ = inputs.AddIndex("Node Indices", "Nx", "Indices of nodes to retrieve.", Access.Twig, Requirement.MayBeMissing).Set(new[] { 0 });
            _ = inputs.AddIndex("Edge Indices", "Ex", "Indices of edges to retrieve.", Access.Twig, Requirement.MayBeMissing).Set(new[] { 0 });
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            _ = outputs.AddPoint("Nodes", "Pt", "Points coincident with indexed graph nodes.", Access.Twig);
            _ = outputs.AddLine("Edges", "Ln", "Lines coincident with indexed graph edges.", Access.Twig);
            _ = outputs.AddBoolean("Two-Way", "2W", "True for two-way edges, false for one-way edges.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            _ = access.GetItem<Graph>(0, out Graph graph);

            _ = access.GetIndices(1, graph.Nodes.Count, out Twig<int>? nodeIndices);
            _ = access.GetIndices(2, graph.Edges.Count, out Twig<int>? edgeIndices);

            // A missing index input becomes an empty twig, so the loops below run zero times
            // instead of failing on null.
            nodeIndices ??= Garden.TwigEmpty<int>();
            edgeIndices ??= Garden.TwigEmpty<int>();

            Pear<Point3d>[] nodePears = new Pear<Point3d>[nodeIndices.LeafCount];
            for (int i = 0; i < nodeIndices.LeafCount; i++)
            {
                if (nodeIndices.NullAt(i))
                {
                    continue;
                }

                int index = nodeIndices.ItemAt(i);

                // Indices are range-checked again here, so a value outside 0 to Count - 1 is
                // skipped rather than thrown on.
                if (index < 0 || index >= graph.Nodes.Count)
                {
                    continue;
                }

                Node node = graph.Nodes[index];
                // The point carries the node's attributes from the graph's node table.
                nodePears[i] = Garden.Pear(node.Location, graph.Nodes.Attributes(node.Attributes));
            }

            Pear<Line>[] edgePears = new Pear<Line>[edgeIndices.LeafCount];
            Pear<bool>[] twoWayPears = new Pear<bool>[edgeIndices.LeafCount];
            for (int i = 0; i < edgeIndices.LeafCount; i++)
            {
                if (edgeIndices.NullAt(i))
                {
                    continue;
                }

                int index = edgeIndices.ItemAt(i);

                if (index < 0 || index >= graph.Edges.Count)
                {
                    continue;
                }

                Edge edge = graph.Edges[index];
                // Edge.A and Edge.B are node indices, so the line runs from node A's location to
                // node B's whatever the edge's direction flag is.
                Line line = new Line(graph.Nodes[edge.A].Location, graph.Nodes[edge.B].Location);

                edgePears[i] = Garden.Pear(line, graph.Edges.Attributes(edge.Attributes));
                // This is filled only where a line was filled, so the Two-Way leaves line up with
                // the Edges leaves.
                twoWayPears[i] = Garden.Pear(edge.Bidirectional);
            }

            access.SetTwig(0, Garden.TwigFromPears(nodePears));
            access.SetTwig(1, Garden.TwigFromPears(edgePears));
            access.SetTwig(2, Garden.TwigFromPears(twoWayPears));
        }
    }
}
