/*
 * Outputs the meta data of every node and every edge of a graph as two lists. Process looks up
 * each element's attributes through the graph's node or edge collection in index order. Entry i in
 * each output therefore belongs to node or edge i, matching the numbering used by the other graph
 * outputs.
 */
using System.Collections.Generic;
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
    [G.Author("ObleDor"), GI.IoId("00000000-4de5-4c12-9bf2-948fc52e460b")]
    public sealed class DissectGraphMeta : G.Components.ModularComponent
    {
        // Methods:
        public DissectGraphMeta() : base(new GN(
            "Dissect Graph Meta", "Extract all node and edge meta data that make up a graph.",
            "Mesh", "Graph", 200, G.UI.Rank.Normal))
        {
            // No more initialization required.
        }

        public DissectGraphMeta(GI.IReader reader) : base(reader)
        {
            // No more initialization required.
        }

        protected override void AddInputs(G.Components.ModularInputAdder inputs)
        {
            inputs.RegularAdder.AddGraph("Graph", "Gf", "Graph to dissect.");
        }

        protected override void AddOutputs(G.Components.ModularOutputAdder outputs)
        {
            outputs.AddMetaData("Node Metas", "Mn", "Meta data assigned to each node.",
                "Nodes", Grasshopper2.Eto.Drawing.OpenColor.Yellow8);
            outputs.AddMetaData("Edge Metas", "Me", "Meta data assigned to each edge.",
                "Edges", Grasshopper2.Eto.Drawing.OpenColor.Cyan7);
        }

        protected override void Process(G.Components.IDataAccess access)
        {
            access.GetItem(0, out G.Types.Graphs.Graph graph);
            // Compute nodes.
            var nodeMetas = new GM[graph.Nodes.Count];
            for (int i = 0; i < graph.Nodes.Count; ++i)
            {
                var node = graph.Nodes[i];
                // The node's Attributes value is passed to the node collection's Attributes
                // lookup, which returns the meta data stored for it.
                nodeMetas[i] = graph.Nodes.Attributes(node.Attributes);
            }
            // Compute edges.
            var edgeMetas = new GM[graph.Edges.Count];
            for (int i = 0; i < graph.Edges.Count; ++i)
            {
                var edge = graph.Edges[i];
                // Edge meta data is looked up the same way through the edge collection.
                edgeMetas[i] = graph.Edges.Attributes(edge.Attributes);
            }
            // Set outputs.
            access.SetTwig(0, GL.TwigFromList((IEnumerable<GM>)nodeMetas,
                null, (IEnumerable<bool>)null));
            access.SetTwig(1, GL.TwigFromList((IEnumerable<GM>)edgeMetas,
                null, (IEnumerable<bool>)null));
        }
    }
}
