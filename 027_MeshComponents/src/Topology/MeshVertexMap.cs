/*
 * For each mesh vertex, lists the topology edges and the faces around it, giving one branch per
 * vertex in mesh vertex order. By default it uses everything connected to the vertex's topology
 * vertex. The alternative mode removes the edges and faces that fail a per-vertex touch test
 * against that specific mesh vertex.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Collections;

namespace MeshComponents.Topology
{
    [Author("ObleDor")]
    [IoId("00000000-bda9-4148-a8f3-3e4212fcc966")]
    public sealed class MeshVertexMap : Component
    {
        public MeshVertexMap() : base(new Nomen("Mesh Vertex Map", "Create a map from all mesh vertices to all edges and facets.", "Mesh", "Topology", 30, Rank.Normal)) { }
        public MeshVertexMap(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh for vertex map extraction.", requirement: Requirement.MustExist);
            // The default of false is the "Topological" preset, in which coincident vertices share
            // connectivity.
            inputs.AddBoolean("Topological Analysis", "Ta", "Include mappings to edges and facets on the other side of an unwelded edge.", falsePreset: ("Topological", "Consider coincident vertices as one."), truePreset: ("Geometrical", "Consider all vertices independently.")).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Edges", "Ed", "For each vertex, the list of all edges that terminate there.", Access.Tree);
            outputs.AddInteger("Facets", "Fc", "For each vertex, the list of all facets that contain it.", Access.Tree);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Rhino.Geometry.Mesh mesh);
            access.GetItem(1, out bool topological);

            // There is one twig per mesh vertex, not per topology vertex, so branch i always
            // describes mesh vertex i.
            var edges = new Twig<int>[mesh.Vertices.Count];
            var facets = new Twig<int>[mesh.Vertices.Count];

            for (int i = 0; i < mesh.Vertices.Count; ++i)
            {
                // Edges and faces are looked up through the topology vertex. In the default mode,
                // coincident mesh vertices therefore get identical branches.
                var vi = mesh.TopologyVertices.TopologyVertexIndex(i);
                var ei = mesh.TopologyVertices.ConnectedEdges(vi);
                var fi = mesh.TopologyVertices.ConnectedFaces(vi);

                // True here means the "Geometrical" preset. In that mode, faces for which
                // Touches(i) is false and edges for which EdgeTouchesVertex(ei, i) is false are
                // removed.
                if (topological)
                {
                    fi = fi.RemoveAll(fi => !mesh.Faces[fi].Touches(i));
                    ei = ei.RemoveAll(ei => !mesh.EdgeTouchesVertex(ei, i));
                }

                // Edge entries are topology edge indices, and facet entries are mesh face indices.
                edges[i] = Garden.TwigFromList(ei);
                facets[i] = Garden.TwigFromList(fi);
            }

            access.SetTree(0, Garden.TreeFromTwigs(edges));
            access.SetTree(1, Garden.TreeFromTwigs(facets));
        }
    }
}
