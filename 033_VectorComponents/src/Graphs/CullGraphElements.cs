/*
 * Removes chosen nodes and edges from a graph and outputs the reduced graph. Process reads the
 * graph and two optional index lists. It turns each list into a boolean mask sized to the input
 * graph's node or edge count, and warns about indices outside that range. It then applies the edge
 * mask before the node mask.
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
    [G.Author("ObleDor"), GI.IoId("00000000-a38b-4b68-b9ce-245cd35eac12")]
    public sealed class CullGraphElements : G.Components.Component
    {
        // Methods:
        public CullGraphElements() : base(new GN(
            "Cull Graph", "Cull nodes and edges from a graph.",
            "Mesh", "Graph", 200, G.UI.Rank.Normal))
        {
            // No more initialization required.
        }

        public CullGraphElements(GI.IReader reader) : base(reader)
        {
            // No more initialization required.
        }

        protected override void AddInputs(G.Components.InputAdder inputs)
        {
            inputs.AddGraph("Graph", "Gf", "Graph to modify.",
                G.Parameters.Access.Item, G.Parameters.Requirement.MustExist);
            inputs.AddIndex("Node Indices", "Nx", "Indices of nodes to cull.",
                G.Parameters.Access.Twig, G.Parameters.Requirement.MayBeMissing);
            inputs.AddIndex("Edge Indices", "Ex", "Indices of edges to cull.",
                G.Parameters.Access.Twig, G.Parameters.Requirement.MayBeMissing);
        }

        protected override void AddOutputs(G.Components.OutputAdder outputs)
        {
            outputs.AddGraph("Graph", "Gf", "Graph with remaining nodes and edges.",
                G.Parameters.Access.Item);
        }

        protected override void Process(G.Components.IDataAccess access)
        {
            access.GetItem(0, out G.Types.Graphs.Graph graph);
            
            access.GetIndices(1, graph.Nodes.Count, out var nodeIndices);
            access.GetIndices(2, graph.Edges.Count, out var edgeIndices);
            // A missing index input arrives as null; replacing it with an empty twig makes the
            // loops below run zero times, so nothing of that kind is culled instead of the call
            // failing.
            nodeIndices = nodeIndices ?? GL.TwigEmpty<int>();
            edgeIndices = edgeIndices ?? GL.TwigEmpty<int>();
            // The cull arrays are mark lists so that duplicate indices are ignored.
            bool[] culledEdges = new bool[graph.Edges.Count];
            // Out-of-range indices only add a warning and are skipped, so the valid ones still
            // apply; for example edge indices {1, 1, 7} on a 3-edge graph give the mask [false,
            // true, false] and one warning for 7.
            foreach (int index in edgeIndices.NonNullItems)
            {
                if (index < 0)
                    access.AddWarning("Invalid Edge",
                        "Edge indices may not be negative.");
                else if (index >= culledEdges.Length)
                    access.AddWarning("Invalid Edge",
                        "Edge indices may not be equal to or larger than " +
                        "the graph edge count.");
                else
                    culledEdges[index] = true;
            }
            // Node indices are checked the same way against the node count, with their own warning
            // title so the two kinds can be told apart.
            bool[] culledNodes = new bool[graph.Nodes.Count];
            foreach (int index in nodeIndices.NonNullItems)
            {
                if (index < 0)
                    access.AddWarning("Invalid Node",
                        "Node indices may not be negative.");
                else if (index >= culledNodes.Length)
                    access.AddWarning("Invalid Node",
                        "Node indices may not be equal to or larger than " +
                        "the graph node count.");
                else
                    culledNodes[index] = true;
            }
            // Both masks were sized from the input graph, so edges are removed while the edge list
            // still matches that numbering; node removal then runs on the edge-reduced graph.
            graph = graph.RemoveEdges(culledEdges);
            graph = graph.RemoveNodes(culledNodes);
            access.SetItem(0, graph);
        }
    }
}
