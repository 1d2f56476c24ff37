using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using System.Collections.Generic;
using Access = Grasshopper2.Parameters.Access;

namespace MeshComponents.Topology
{
    [Author("ObleDor")]
    [IoId("00000000-a97d-401d-bc22-2457164da59d")]
    public sealed class EdgeNeighbours : Component
    {
        public EdgeNeighbours() : base(new Nomen("Edge Neighbours", "Find all edge indices emanating from the end points of a given edge.", "Mesh", "Topology", 50, Rank.Normal))
        {
        }

        public EdgeNeighbours(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to examine.", Access.Item).Set(Mesh.CreateFromBox(new BoundingBox(0.0, 0.0, 0.0, 1.0, 1.0, 1.0), 1, 1, 1));
            inputs.AddInteger("Edge Index", "Ei", "Index of edge under examination.", Access.Item).Set(0);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Start Edges", "E1", "Indices of all edges emanating from the start of the given edge.", Access.Twig);
            outputs.AddInteger("End Edges", "E2", "Indices of all edges emanating from the end of the given edge.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out int edgeIndex);

            access.VerifyDomain(edgeIndex, (0, mesh.TopologyEdges.Count - 1), "edge index");

            IndexPair vertices = mesh.TopologyEdges.GetTopologyVertices(edgeIndex);
            var startEdges = new List<int>();
            var endEdges = new List<int>();

            foreach (int connectedEdge in mesh.TopologyVertices.ConnectedEdges(vertices.I))
            {
                // Leaving out the chosen edge keeps only its neighbours. For example, a vertex
                // joined to three edges yields two entries.
                if (connectedEdge != edgeIndex) startEdges.Add(connectedEdge);
            }

            foreach (int connectedEdge in mesh.TopologyVertices.ConnectedEdges(vertices.J))
            {
                if (connectedEdge != edgeIndex) endEdges.Add(connectedEdge);
            }

            access.SetTwig(0, Garden.TwigFromList(startEdges));
            access.SetTwig(1, Garden.TwigFromList(endEdges));
        }
    }
}
