using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace MeshComponents.Topology
{
    [Author("ObleDor")]
    [IoId("00000000-c4dd-4aa3-a6b8-92c853945eca")]
    public sealed class EdgeVertices : Component
    {
        public EdgeVertices() : base(new Nomen("Edge Vertices", "Find all the vertex indices at either end of a given mesh edge.", "Mesh", "Topology", 50, Rank.Normal))
        {
        }

        public EdgeVertices(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to examine.", Grasshopper2.Parameters.Access.Item).Set(Mesh.CreateFromBox(new BoundingBox(0.0, 0.0, 0.0, 1.0, 1.0, 1.0), 1, 1, 1));
            inputs.AddInteger("Edge Index", "Ei", "Index of edge under examination.", Grasshopper2.Parameters.Access.Item).Set(0);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Start Vertices", "V1", "Indices of all vertices at the start of the given edge.", Grasshopper2.Parameters.Access.Twig);
            outputs.AddInteger("End Vertices", "V2", "Indices of all vertices at the end of the given edge.", Grasshopper2.Parameters.Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out int edgeIndex);

            access.VerifyDomain(edgeIndex, (0, mesh.TopologyEdges.Count - 1), "edge index");

            IndexPair vertices = mesh.TopologyEdges.GetTopologyVertices(edgeIndex);
            // A topology vertex can stand for several coincident mesh vertices where the mesh is
            // unwelded, which is why each end yields a twig rather than a single index. On a fully
            // welded mesh each twig holds one index.
            access.SetTwig(0, mesh.TopologyVertices.MeshVertexIndices(vertices.I));
            access.SetTwig(1, mesh.TopologyVertices.MeshVertexIndices(vertices.J));
        }
    }
}
