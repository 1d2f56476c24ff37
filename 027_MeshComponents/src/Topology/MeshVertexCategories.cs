/*
 * Sorts every vertex of a mesh into exactly one of four categories (non-manifold, naked, unwelded
 * or welded) by looking at the topology edges that meet at it. Each category has two outputs: the
 * vertex points and the matching mesh vertex indices. Process allocates the eight lists, calls
 * Categorise once per mesh vertex, and then writes the lists to the outputs by position. Because
 * of that, the output order set in AddOutputs and the twig slots in Process have to stay in step.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System.Collections.Generic;

namespace MeshComponents.Topology
{
    [Author("ObleDor")]
    [IoId("00000000-9d32-4738-b840-3c3db1c0656e")]
    public sealed class MeshVertexCategories : ModularComponent
    {
        public MeshVertexCategories() : base(new Nomen("Vertex Categories", "Group the vertices of a mesh into various mutually exclusive categories.", "Mesh", "Topology", 20, Rank.Normal)) { }
        public MeshVertexCategories(IReader reader) : base(reader) { }

        protected override void AddInputs(ModularInputAdder inputs)
        {
            // The default input is a 4 by 2 face grid, so its boundary vertices, whose edges each
            // border one face, show up as naked.
            var sample = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-2, 2), new Interval(-1, 1), 4, 2);

            inputs.RegularAdder.AddMesh("Mesh", "Ms", "Mesh whose vertices to categorise.", requirement: Requirement.MustExist).Set(sample);
        }

        protected override void AddOutputs(ModularOutputAdder outputs)
        {
            // Outputs come in point/index pairs that share a group name. Process writes slots 0 to
            // 7 in this order, and the icon loop below assumes points are at even slots and
            // indices at odd ones.
            outputs.AddPoint("Welded Vertices", "Wv", "Vertices with only welded edges.", "Welded", OpenColor.Lime4);
            outputs.AddHiddenInteger("Welded Indices", "Wi", "Indices of vertices with only welded edges.", "Welded", OpenColor.Lime3);

            outputs.AddPoint("Unwelded Vertices", "Uv", "Vertices with at least one unwelded edge, and without any naked or non-manifold edges.", "Unwelded", OpenColor.Yellow4);
            outputs.AddHiddenInteger("Unwelded Indices", "Ui", "Indices of vertices with at least one unwelded edge, and without any naked or non-manifold edges.", "Unwelded", OpenColor.Yellow4);

            outputs.AddPoint("Naked Vertices", "Nv", "Vertices with at least one naked edge, and without any non-manifold edges.", "Naked", OpenColor.Orange4);
            outputs.AddHiddenInteger("Naked Indices", "Ni", "Indices of vertices with at least one naked edge, and without any non-manifold edges.", "Naked", OpenColor.Orange3);

            outputs.AddPoint("Non-manifold Vertices", "Xv", "Vertices with at least one non-manifold edge.", "Non-Manifold", OpenColor.Red9);
            outputs.AddHiddenInteger("Non-manifold Indices", "Xi", "Indices of vertices with at least one non-manifold edge.", "Non-Manifold", OpenColor.Red8);

            // With i at 0, 2, 4 and 6, the slots i and i+1 cover all eight outputs. Any new or
            // reordered output must keep this point/index alternation.
            for (int i = 0; i <= 6; i += 2)
            {
                ((IDocumentObject)outputs[i]).CustomValues.Set("__icon", "VertexIcon");
                ((IDocumentObject)outputs[i + 1]).CustomValues.Set("__icon", "IndexIcon");
            }
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);

            // Each list is sized to the full vertex count because a single category can receive
            // every vertex.
            var Wv = new List<Point3d>(mesh.Vertices.Count);
            var Uv = new List<Point3d>(mesh.Vertices.Count);
            var Nv = new List<Point3d>(mesh.Vertices.Count);
            var Xv = new List<Point3d>(mesh.Vertices.Count);
            var Wi = new List<int>(mesh.Vertices.Count);
            var Ui = new List<int>(mesh.Vertices.Count);
            var Ni = new List<int>(mesh.Vertices.Count);
            var Xi = new List<int>(mesh.Vertices.Count);

            // The loop runs over mesh vertices, not topology vertices, so coincident copies of a
            // location are each reported with their own index.
            for (int i = 0; i < mesh.Vertices.Count; ++i)
                Categorise(mesh, i, Wv, Wi, Uv, Ui, Nv, Ni, Xv, Xi);

            access.SetTwig(0, Garden.TwigFromList(Wv));
            access.SetTwig(1, Garden.TwigFromList(Wi));
            access.SetTwig(2, Garden.TwigFromList(Uv));
            access.SetTwig(3, Garden.TwigFromList(Ui));
            access.SetTwig(4, Garden.TwigFromList(Nv));
            access.SetTwig(5, Garden.TwigFromList(Ni));
            access.SetTwig(6, Garden.TwigFromList(Xv));
            access.SetTwig(7, Garden.TwigFromList(Xi));
        }

        /// <summary>
        /// Adds vertex vi to exactly one point list and its index to the matching index list, so
        /// the two lists in a pair stay aligned item by item. Edge checks use the topology vertex
        /// shared by every mesh vertex at that location.
        /// </summary>
        internal static void Categorise(Mesh mesh, int vi, List<Point3d> vW, List<int> iW, List<Point3d> vU, List<int> iU, List<Point3d> vN, List<int> iN, List<Point3d> vX, List<int> iX)
        {
            int ti = mesh.TopologyVertices.TopologyVertexIndex(vi);
            var point = mesh.Vertices.Point3dAt(vi);
            
            bool naked = false, unwelded = false, nonmanifold = false;
            // The naked and unwelded flags build up across all the edges. Only a non-manifold edge
            // stops the loop early, because it outranks the other categories and no later edge
            // could change the result.
            foreach (var ei in mesh.TopologyVertices.ConnectedEdges(ti))
            {
                var count = mesh.TopologyEdges.GetConnectedFaces(ei).Length;
                if (count > 2)
                {
                    nonmanifold = true;
                    break;
                }
                // Any edge that borders neither exactly one face nor more than two faces goes on
                // to the unwelded test.
                if (count == 1) naked = true;
                else if (mesh.TopologyEdges.IsEdgeUnwelded(ei)) unwelded = true;
            }

            // Precedence is non-manifold, then naked, then unwelded, then welded. For example, a
            // vertex with one naked edge and one unwelded edge goes to Naked only.
            if (nonmanifold)
            {
                vX.Add(point);
                iX.Add(vi);
                return;
            }
            if (naked)
            {
                vN.Add(point);
                iN.Add(vi);
                return;
            }
            if (unwelded)
            {
                vU.Add(point);
                iU.Add(vi);
                return;
            }
            vW.Add(point);
            iW.Add(vi);
        }
    }
}
