/*
 * Splits a graph into per-node and per-edge outputs: node points, node class labels and incident
 * edge indices, then edge lines, edge class labels and the node indices at each edge's ends.
 * Process fills one array per output, indexed by node or edge number, in two passes. It then
 * writes each array to the output at the position it was declared in AddOutputs. Class labels are
 * comma-joined tags derived from edge counts and directions at each node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using G = Grasshopper2;
using GI = GrasshopperIO;
using GL = Grasshopper2.Data.Garden;
using GM = Grasshopper2.Data.Meta.MetaData;
using GN = Grasshopper2.UI.Nomen;
using R = Rhino;
using RM = Rhino.RhinoMath;

namespace VectorComponents.Graphs
{
    [G.Author("ObleDor"), GI.IoId("00000000-3d71-44ff-945d-0b1a42729eb3")]
    public sealed class DissectGraph : G.Components.ModularComponent
    {
        // Methods:
        public DissectGraph() : base(new GN(
            "Dissect Graph", "Extract all nodes and edges that make up a graph.",
            "Mesh", "Graph", 200, G.UI.Rank.Normal))
        {
            // No more initialization required.
        }

        public DissectGraph(GI.IReader reader) : base(reader)
        {
            // No more initialization required.
        }

        protected override void AddInputs(G.Components.ModularInputAdder inputs)
        {
            inputs.RegularAdder.AddGraph("Graph", "Gf", "Graph to dissect.");
        }

        protected override void AddOutputs(G.Components.ModularOutputAdder outputs)
        {
            // Nodes.
            outputs.AddPoint("Node Points", "Nd", "Locations of the graph nodes.",
                "Nodes", Grasshopper2.Eto.Drawing.OpenColor.Yellow7);
            outputs.AddHiddenText("Node Classes", "Nc",
                "Structure and traffic classes of the node.",
                "Nodes", Grasshopper2.Eto.Drawing.OpenColor.Red6);
            outputs.AddHiddenText("Edge Indices", "Ei",
                "Indices of all edges that connect to this node.",
                "Nodes", Grasshopper2.Eto.Drawing.OpenColor.Orange6);
            // Edges.
            outputs.AddLine("Edge Lines", "Ed", "Line segments covering the graph edges.",
                "Edges", Grasshopper2.Eto.Drawing.OpenColor.Indigo6);
            outputs.AddHiddenText("Edge Classes", "Ec",
                "Structure and traffic classes of the edge.",
                "Edges", Grasshopper2.Eto.Drawing.OpenColor.Indigo6);
            outputs.AddHiddenInteger("Start Node", "N0",
                "Index of the node at the start of the edge.",
                "Edges", Grasshopper2.Eto.Drawing.OpenColor.Cyan6);
            outputs.AddHiddenInteger("End Node", "N1",
                "Index of the node at the end of the edge.",
                "Edges", Grasshopper2.Eto.Drawing.OpenColor.Teal6);
            // Icon edits.
            outputs[0].CustomValues.Set("__icon", "NodePoint");
            outputs[1].CustomValues.Set("__icon", "NodeTopology");
            outputs[2].CustomValues.Set("__icon", "NodeEdgeIndices");
            outputs[3].CustomValues.Set("__icon", "EdgeLine");
            outputs[4].CustomValues.Set("__icon", "EdgeTopology");
            outputs[5].CustomValues.Set("__icon", "EdgeANode");
            outputs[6].CustomValues.Set("__icon", "EdgeBNode");
        }

        protected override void Process(G.Components.IDataAccess access)
        {
            access.GetItem(0, out G.Types.Graphs.Graph graph);
            // Nodes.
            var points = new G.Data.Pear<Rhino.Geometry.Point3d>[graph.Nodes.Count];
            var nodeClasses = new G.Data.Pear<string>[graph.Nodes.Count];
            var nodeIndices = new G.Data.Pear<string>[graph.Nodes.Count];
            // Edges.
            var lines = new G.Data.Pear<Rhino.Geometry.Line>[graph.Edges.Count];
            var edgeClasses = new G.Data.Pear<string>[graph.Edges.Count];
            var sourceNodes = new G.Data.Pear<int>[graph.Edges.Count];
            var targetNodes = new G.Data.Pear<int>[graph.Edges.Count];
            // Compute nodes.
            for (int i = 0; i < graph.Nodes.Count; ++i)
            {
                var node = graph.Nodes[i];
                // Each point carries the attributes that graph.Nodes.Attributes returns for the
                // node, so data attached to a node travels with its location.
                points[i] = GL.Pear(node.Location,
                    graph.Nodes.Attributes(node.Attributes));
                int[] inIndices = graph.Edges.IncomingEdges(i).ToArray();
                int[] outIndices = graph.Edges.OutgoingEdges(i).ToArray();
                int[] dualIndices = graph.Edges.BothWaysEdges(i).ToArray();
                // The total counts every incident edge once, whatever its direction, and selects
                // isolated (0), tip (1), chain (2) or joint (3 or more).
                int edgeCount = inIndices.Length + outIndices.Length + dualIndices.Length;
                var classes = new List<string>();
                if (edgeCount == 0)
                    classes.Add("isolated");
                else
                {
                    if (edgeCount == 1)
                        classes.Add("tip");
                    else if (edgeCount == 2)
                        classes.Add("chain");
                    else if (edgeCount >= 3)
                        classes.Add("joint");
                    // A second tag describes flow: source when there are no incoming or two-way
                    // edges, sink when there are no outgoing or two-way edges, cul-de-sac when the
                    // only edge is a single two-way edge, otherwise transit. For example one
                    // incoming plus one two-way edge gives "chain,transit", and a single two-way
                    // edge gives "tip,cul-de-sac". Isolated nodes get no flow tag.
                    if (inIndices.Length + dualIndices.Length == 0)
                        classes.Add("source");
                    else if (outIndices.Length + dualIndices.Length == 0)
                        classes.Add("sink");
                    else if (inIndices.Length + outIndices.Length == 0 &&
                             dualIndices.Length == 1)
                        classes.Add("cul-de-sac");
                    else
                        classes.Add("transit");
                }
                nodeClasses[i] = GL.Pear(string.Join(",", classes));
                // Edge indices are listed incoming first, then outgoing, then two-way, joined by
                // commas, so the grouping is not marked in the text.
                nodeIndices[i] = GL.Pear(string.Join(",",
                    G.Extensions.ArrayEx.Chain<int>(inIndices,
                        new IEnumerable<int>[] { outIndices, dualIndices })));
            }
            // Compute edges.
            for (int i = 0; i < graph.Edges.Count; ++i)
            {
                var edge = graph.Edges[i];
                // The line runs from node A to node B, so its direction matches the start and end
                // node outputs.
                var line = new Line(graph.Nodes[edge.A].Location,
                    graph.Nodes[edge.B].Location);
                lines[i] = GL.Pear(line, graph.Edges.Attributes(edge.Attributes));
                sourceNodes[i] = GL.Pear(edge.A);
                targetNodes[i] = GL.Pear(edge.B);
                var classes = new List<string>();
                // One is subtracted from each end's total edge count, so a start node with three
                // edges gives startEdges 2.
                int startEdges = graph.Edges.TotalCount(edge.A) - 1;
                int endEdges = graph.Edges.TotalCount(edge.B) - 1;
                if (edge.Bidirectional)
                    classes.Add("two-way");
                else
                {
                    classes.Add("one-way");
                    // A one-way edge is a dead end when its end node B has no outgoing and no
                    // two-way edges, so travel along it cannot continue.
                    if (graph.Edges.OutgoingCount(edge.B) +
                        graph.Edges.BothWaysCount(edge.B) == 0)
                        classes.Add("dead-end");
                }
                // Tip wins when either end count is zero, and chain needs both counts to be one.
                // Joint covers any remaining case with a count of two or more; for example, counts
                // 1 and 2 give "joint".
                if (startEdges == 0 || endEdges == 0)
                    classes.Add("tip");
                else if (startEdges == 1 && endEdges == 1)
                    classes.Add("chain");
                else if (startEdges >= 2 || endEdges >= 2)
                    classes.Add("joint");
                edgeClasses[i] = GL.Pear(string.Join(",", classes));
            }
            // Set outputs.
            access.SetTwig(0, GL.TwigFromPears(points));
            access.SetTwig(1, GL.TwigFromPears(nodeClasses));
            access.SetTwig(2, GL.TwigFromPears(nodeIndices));
            access.SetTwig(3, GL.TwigFromPears(lines));
            access.SetTwig(4, GL.TwigFromPears(edgeClasses));
            access.SetTwig(5, GL.TwigFromPears(sourceNodes));
            access.SetTwig(6, GL.TwigFromPears(targetNodes));
        }
    }
}
