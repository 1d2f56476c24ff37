/*
 * Sorts mesh vertices into non-manifold, naked, unwelded and welded groups using the same edge
 * rules and precedence as the newer categories component. It outputs only points, and tags each
 * point with its mesh vertex index as metadata. A boolean input chooses between one entry per
 * distinct topology vertex and one entry per mesh vertex. Process loops over whichever set was
 * chosen and hands a -1 sentinel to Categorise for the other index.
 */
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace MeshComponents.Topology
{
    [Obsolete, Author("ObleDor")]
    [IoId("00000000-59c6-44be-8cb0-d9afe3ea8b24")]
    public sealed class MeshVertexCategories_Obsolete : Component
    {
        public MeshVertexCategories_Obsolete() : base(new Nomen("Vertex Categories", "Group the vertices of a mesh into various mutually exclusive categories.", "Mesh", "Topology", 20, Rank.Normal)) { }
        public MeshVertexCategories_Obsolete(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh whose vertices to categorise.", requirement: Requirement.MustExist);
            // The default of false selects the "Topological" preset, which gives one result per
            // distinct location.
            inputs.AddBoolean("Topological Analysis", "Ta", "Only consider vertices with distinct locations.", falsePreset: ("Topological", "Only consider distinct vertices."), truePreset: ("Geometrical", "Consider all vertices.")).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Welded Vertices", "Wv", "Vertices with only welded edges.");
            outputs.AddPoint("Unwelded Vertices", "Uv", "Vertices with at least one unwelded edge, and without any naked or non-manifold edges.");
            outputs.AddPoint("Naked Vertices", "Nv", "Vertices with at least one naked edge, and without any non-manifold edges.");
            outputs.AddPoint("Non-manifold Vertices", "Xv", "Vertices with at least one non-manifold edge.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            // The variable is true for the "Geometrical" preset, so the branch below that runs on
            // !topological is the topological mode.
            access.GetItem(1, out bool topological);

            var Wv = new List<Point3d>(mesh.Vertices.Count);
            var Uv = new List<Point3d>(mesh.Vertices.Count);
            var Nv = new List<Point3d>(mesh.Vertices.Count);
            var Xv = new List<Point3d>(mesh.Vertices.Count);
            var mWv = new List<MetaData>(mesh.Vertices.Count);
            var mUv = new List<MetaData>(mesh.Vertices.Count);
            var mNv = new List<MetaData>(mesh.Vertices.Count);
            var mXv = new List<MetaData>(mesh.Vertices.Count);

            // Example: mesh vertices 5 and 9 share topology vertex 3. Topological mode emits one
            // point for index 3. Geometrical mode emits two points, tagged 5 and 9.
            if (!topological)
            {
                for (int i = 0; i < mesh.TopologyVertices.Count; ++i)
                    Categorise(mesh, -1, i, Wv, mWv, Uv, mUv, Nv, mNv, Xv, mXv);
            }
            else
            {
                for (int i = 0; i < mesh.Vertices.Count; ++i)
                    Categorise(mesh, i, -1, Wv, mWv, Uv, mUv, Nv, mNv, Xv, mXv);
            }

            access.SetTwig(0, Garden.TwigFromList(Wv, mWv));
            access.SetTwig(1, Garden.TwigFromList(Uv, mUv));
            access.SetTwig(2, Garden.TwigFromList(Nv, mNv));
            access.SetTwig(3, Garden.TwigFromList(Xv, mXv));
        }

        /// <summary>
        /// Exactly one of vi and ti is expected to be non-negative, and -1 marks the unset one. If
        /// both are -1, the method throws. If vi is set, any value passed in ti is replaced.
        /// </summary>
        internal static void Categorise(Mesh mesh, int vi, int ti, List<Point3d> vW, List<MetaData> mW, List<Point3d> vU, List<MetaData> mU, List<Point3d> vN, List<MetaData> mN, List<Point3d> vX, List<MetaData> mX)
        {
            if (vi >= 0)
                ti = mesh.TopologyVertices.TopologyVertexIndex(vi);
            else if (ti >= 0)
                vi = mesh.TopologyVertices.MeshVertexIndices(ti)[0];
            else
                throw new IndexOutOfRangeException("Either the 'vi' or the 'ti' index has to be set.");

            var point = mesh.Vertices.Point3dAt(vi);
            // The metadata carries the mesh vertex index under the standard index name. It is
            // added to the list alongside the point, so TwigFromList can pair them by position.
            var meta = MetaData.Empty.Add(StandardNames.Data.Index, vi);

            bool naked = false, unwelded = false, nonmanifold = false;
            // Only a non-manifold edge ends the scan early, because it decides the category
            // outright. Naked and unwelded findings keep accumulating over the remaining edges.
            foreach (var ei in mesh.TopologyVertices.ConnectedEdges(ti))
            {
                var count = mesh.TopologyEdges.GetConnectedFaces(ei).Length;
                if (count > 2)
                {
                    nonmanifold = true;
                    break;
                }
                if (count == 1)
                {
                    naked = true;
                }
                else if (mesh.TopologyEdges.IsEdgeUnwelded(ei))
                    unwelded = true;
            }

            // Precedence is non-manifold, naked, unwelded, welded, and each vertex is added to
            // exactly one group.
            if (nonmanifold)
            {
                vX.Add(point);
                mX.Add(meta);
                return;
            }
            if (naked)
            {
                vN.Add(point);
                mN.Add(meta);
                return;
            }
            if (unwelded)
            {
                vU.Add(point);
                mU.Add(meta);
                return;
            }
            vW.Add(point);
            mW.Add(meta);
        }
    }
}
