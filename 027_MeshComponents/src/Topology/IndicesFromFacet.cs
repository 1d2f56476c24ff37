/*
 * Splits one mesh face into its four corner vertex indices, A to D, each sent to its own output.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Topology
{
    [Author("ObleDor")]
    [IoId("00000000-ae75-4caf-bbb3-dd6763f96f2a")]
    public sealed class IndicesFromFacet : Component
    {
        public IndicesFromFacet() : base(new Nomen("Indices From Facet", "Extract the vertex indices located at the corners of a mesh facet.", "Mesh", "Topology", 10, Rank.Normal))
        {
        }

        public IndicesFromFacet(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            // The default facet is a quad over vertices 0 to 3.
            inputs.AddMeshFacet("Facet", "Fa", "Mesh facet to extract indices from.", Grasshopper2.Parameters.Access.Item).Set(new MeshFace(0, 1, 2, 3));
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("First Index", "A", "Vertex index at first corner.", Grasshopper2.Parameters.Access.Item);
            outputs.AddInteger("Second Index", "B", "Vertex index at second corner.", Grasshopper2.Parameters.Access.Item);
            outputs.AddInteger("Third Index", "C", "Vertex index at third corner.", Grasshopper2.Parameters.Access.Item);
            outputs.AddInteger("Fourth Index", "D", "Vertex index at fourth corner. If the facet is a triangle, the fourth index will be equal to the third index.", Grasshopper2.Parameters.Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            // Nothing is checked here: the indices are passed on exactly as stored, since no mesh
            // is supplied to compare them against.
            access.GetItem(0, out MeshFace facet);
            access.SetItem(0, facet.A);
            access.SetItem(1, facet.B);
            access.SetItem(2, facet.C);
            // Because a triangle repeats its third index as D, comparing the C and D outputs tells
            // triangles apart from quads.
            access.SetItem(3, facet.D);
        }
    }
}
