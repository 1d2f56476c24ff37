/*
 * Reports which mesh faces use a chosen topology edge. The edge index is checked against the
 * mesh's topology edge count, then GetConnectedFaces returns the indices of the faces sharing that
 * edge, output together as one twig.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Topology
{
    [Author("ObleDor")]
    [IoId("00000000-eefc-4e35-9b59-d75860a8370c")]
    public sealed class EdgeFacets : Component
    {
        public EdgeFacets() : base(new Nomen("Edge Facets", "Find all the facet indices relying on a given edge.", "Mesh", "Topology", 50, Rank.Normal))
        {
        }

        public EdgeFacets(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to examine.", Grasshopper2.Parameters.Access.Item).Set(Mesh.CreateFromBox(new BoundingBox(0.0, 0.0, 0.0, 1.0, 1.0, 1.0), 1, 1, 1));
            inputs.AddInteger("Edge Index", "Ei", "Index of the edge under examination.", Grasshopper2.Parameters.Access.Item).Set(0);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Facet Vertices", "Fi", "Indices of all facets relying on the given edge.", Grasshopper2.Parameters.Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out int edgeIndex);

            // The valid range is 0 to the topology edge count minus one.
            access.VerifyDomain(edgeIndex, (0, mesh.TopologyEdges.Count - 1), "edge index");

            // An edge shared by two faces yields two indices, while a naked edge on the mesh
            // boundary yields one.
            int[] facets = mesh.TopologyEdges.GetConnectedFaces(edgeIndex);
            access.SetTwig(0, facets);
        }
    }
}
