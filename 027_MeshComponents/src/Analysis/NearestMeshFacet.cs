/*
 * Finds the mesh face closest to a point using RhinoCommon's ClosestMeshPoint, then outputs that
 * face's index and its boundary polyline.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
    [IoId("00000000-037e-449a-b998-e3fba895d1d0")]
    [Author("ElenaV")]
    public sealed class NearestMeshFacet : Component
    {
        public NearestMeshFacet()
        : base(new Nomen("Nearest Mesh Facet", "Find the mesh facet closest to a given search locus.", "Mesh", "Analysis", 50))
        {
        }

        public NearestMeshFacet(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh to examine.");
            inputs.AddPoint("Locus", "Lc", "Search locus.");
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddInteger("Facet Index", "Fi", "Index of nearest facet.");
            outputs.AddPolyline("Facet Boundary", "Bd", "Boundary of nearest facet.");
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out Point3d point);

            // Closest mesh feature.
            var meshPoint = mesh.ClosestMeshPoint(point, double.PositiveInfinity);

            // Output.
            if (meshPoint.FaceIndex >= 0)
            {
                // The returned area is discarded. The call is made only for the boundary polyline
                // it hands back through the out parameter.
                mesh.Faces[meshPoint.FaceIndex].Area(mesh, out var polyline);

                access.SetItem(0, meshPoint.FaceIndex);
                access.SetItem(1, polyline);
            }
        }
    }
}
