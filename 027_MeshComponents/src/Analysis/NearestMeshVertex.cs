/*
 * Finds the mesh vertex nearest to a point with a linear minimum search over all vertex locations,
 * then outputs its index and location.
 */
using Grasshopper2;
using Grasshopper2.Components;
using static Grasshopper2.Maths;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
    [IoId("00000000-12ba-43c0-aa75-98d2a44f0e97")]
    [Author("ElenaV")]
    public sealed class NearestMeshVertex : Component
    {
        public NearestMeshVertex()
        : base(new Nomen("Nearest Mesh Vertex", "Find the mesh vertex closest to a given search locus.", "Mesh", "Analysis", 50))
        {
        }

        public NearestMeshVertex(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to examine.");
            inputs.AddPoint("Locus", "Lc", "Search locus.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Vertex Index", "Vi", "Index of nearest vertex.");
            outputs.AddPoint("Vertex Location", "Pt", "Location of nearest vertex.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out Point3d point);

            // Minimum search for nearest vertex.
            var search = new MinimumSearch<int>();
            // The vertices are copied once into a double-precision array. Both the search and the
            // location output use this array, so the index and the point always match.
            var vertices = mesh.Vertices.ToPoint3dArray();
            for (int i = 0; i < vertices.Length; i++)
            {
                // Each vertex is considered with its plain Euclidean distance to the locus and
                // paired with its index.
                search.Consider(vertices[i].DistanceTo(point), i);
            }

            // Output.
            if (search.HasInstance)
            {
                access.SetItem(0, search.Instance);
                access.SetItem(1, vertices[search.Instance]);
            }
        }
    }
}
