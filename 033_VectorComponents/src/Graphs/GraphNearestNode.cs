/*
 * Finds the single graph node closest to a given point by measuring the distance from the point to
 * every node. A MinimumSearch keeps the smallest distance seen and the index of its node. The
 * index and the distance are output as pears that carry the winning node's metadata. A graph with
 * no nodes produces an error and no outputs.
 */
using System.Linq;

using GrasshopperIO;

using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data.Meta;
using Grasshopper2.Data;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Graphs;
using Grasshopper2.Types;
using Grasshopper2.UI;

using Rhino.Geometry;

namespace VectorComponents.Graphs
{
    [IoId(GUID)]
    [Author("ObleDor")]
    public sealed class GraphNearestNode : Component
    {
        private const string GUID = "00000000-a7c2-429c-b555-d419eaaddbfc";
        public GraphNearestNode() : base(new Nomen("Graph Nearest Node", "Find the graph node nearest to a point.", "Mesh", "Graph", 100, Rank.Normal, null)) { }
        public GraphNearestNode(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGraph("Graph", "Gf", "Graph to search.", Access.Item, Requirement.MustExist);
            inputs.AddPoint("Point", "Pt", "Point for nearest node search.", Access.Item, Requirement.MustExist).Set(Point3d.Origin);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Node", "Nx", "Index of nearest node.", Access.Item);
            outputs.AddNumber("Distance", "Dx", "Distance from the point to the nearest node.", Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // inputs
            access.GetItem(0, out Graph graph);
            access.GetItem(1, out Point3d p);

            // Each candidate is offered as (distance, node index). The search keeps the index with
            // the smallest distance.
            var search = new MinimumSearch<int>();
            for (var i = 0; i < graph.Nodes.Count; i++)
            {
                var n = graph.Nodes[i].Location;
                var d = n.DistanceTo(p);
                search.Consider(d, i);
            }

            // This happens only when the loop considered nothing, that is, when the graph has zero
            // nodes.
            if (!search.HasInstance)
            {
                access.AddError("Empty Search", "No nearest node could be found.");
                return;
            }

            // The nearest node's attributes are attached to both outputs, so its metadata travels
            // with the index and the distance.
            var md = graph.Nodes.Attributes(graph.Nodes[search.Instance].Attributes);
            var pi = Garden.Pear(search.Instance, md);
            // Boundary holds the smallest distance passed to Consider, which is the distance to
            // the winning node.
            var pd = Garden.Pear(search.Boundary, md);

            // outputs
            access.SetPear(0, pi);
            access.SetPear(1, pd);
        }
    }
}
