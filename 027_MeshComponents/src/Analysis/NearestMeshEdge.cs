/*
 * Finds the topology edge of a mesh that lies closest to a point by scanning every edge with a
 * minimum search, then outputs that edge's index and line.
 */
using Grasshopper2;
using Grasshopper2.Components;
using static Grasshopper2.Maths;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
    [IoId("00000000-fceb-4458-a28d-70dff8c67486")]
    [Author("ElenaV")]
    public sealed class NearestMeshEdge : Component
    {
        public NearestMeshEdge()
        : base(new Nomen("Nearest Mesh Edge", "Find the mesh edge closest to a search locus.", "Mesh", "Analysis", 50))
        {
        }

        public NearestMeshEdge(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to examine.");
            inputs.AddPoint("Locus", "Lc", "Search locus.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Edge Index", "Ei", "Index of nearest edge.");
            outputs.AddLine("Edge Line", "Ln", "Line shape of nearest edge.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out Rhino.Geometry.Point3d point);

            // Minimum search for nearest edge.
            var search = new MinimumSearch<int>();
            for (int i = 0; i < mesh.TopologyEdges.Count; i++)
            {
                // Passing true measures the distance to the finite edge segment, not to its
                // infinite extension. Each distance is paired with its edge index.
                search.Consider(mesh.TopologyEdges.EdgeLine(i).DistanceTo(point, true), i);
            }

            // Output.
            if (search.HasInstance)
            {
                access.SetItem(0, search.Instance);
                // The line is rebuilt from the winning index rather than stored during the search.
                access.SetItem(1, mesh.TopologyEdges.EdgeLine(search.Instance));
            }
        }
    }
}
