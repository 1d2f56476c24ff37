/*
 * Replaces a mesh's vertex normals with a user-supplied vector list and works on a duplicate of
 * the input. An empty list clears both vertex and face normals. Otherwise the list is reused
 * cyclically through Maths.Wrap to give every vertex a normal, null entries become zero vectors,
 * and all other entries are unitized.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Modifiers
{
    [IoId("00000000-612f-452b-b3ed-96d8523cad05")]
    [Author("AlexW")]
    public sealed class SetMeshNormals : Component
    {
        public SetMeshNormals()
            : base
        (
            new Nomen
            (
                "Set Mesh Normals",
                "Set the vertex normals of an existing mesh.",
                "Mesh",
                "Modifiers",
                50,
                Rank.Normal
            )
        )
        {
        }

        public SetMeshNormals(IReader reader)
            : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            // An example input mesh.
            inputs.AddMesh("Mesh", "Ms", "Mesh to modify.", Access.Item).Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1.0, 1.0), new Interval(-1.0, 1.0), 19, 19));

            // An example input vector list.
            inputs.AddVector("Normals", "Nr", "Per-vertex normals.", Access.Twig).Set
            (
                new Vector3d(-0.8, 0, 1),
                new Vector3d(-0.3, 0, 1),
                new Vector3d(+0.3, 0, 1),
                new Vector3d(+0.8, 0, 1)
            );

            // Make the mesh input partly hidden.
            inputs[0].Display = Grasshopper2.Doc.ObjectDisplay.Visible;
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Mesh with modified normals.");
        }

        protected override void Process(IDataAccess access)
        {
            // Get inputs and duplicate the mesh.
            access.GetItem(0, out Mesh mesh);
            access.GetTwig(1, out Twig<Vector3d> normalsTwig);
            // The duplicate is made before either branch, so both the clearing path and the
            // setting path leave the input mesh untouched.
            mesh = mesh.DuplicateMesh();

            // The user is deleting all normals.
            if (normalsTwig.ItemCount == 0)
            {
                // An empty list removes the normals entirely instead of raising a mismatch error.
                // Face normals are cleared as well, so no stale normals remain.
                mesh.Normals.Clear();
                mesh.FaceNormals.Clear();
                access.SetItem(0, mesh);
                return;
            }

            // We need a normal per vertex, so wrap.
            int vertexCount = mesh.Vertices.Count;
            // One entry per vertex, filled from the shorter or equal-length input list.
            Vector3f[] normalsWrapped = new Vector3f[vertexCount];
            for (int i = 0; i < vertexCount; i++)
            {
                // Keeps the index within the normals list, so a list shorter than the vertex count
                // repeats across the vertices.
                int normalIndex = Maths.Wrap(i, 0, normalsTwig.LeafCount);
                if (normalsTwig.NullAt(normalIndex))
                {
                    // A null entry is written as a zero vector rather than skipped, which keeps
                    // the array aligned with the vertex indices.
                    normalsWrapped[i] = Vector3f.Zero;
                    continue;
                }
                Vector3f normal = normalsTwig.ItemAt(normalIndex).To3f();
                // Input vectors of any length are scaled to unit length before they are stored.
                normal.Unitize();
                normalsWrapped[i] = normal;
            }

            // Set the new normals on the mesh.
            mesh.Normals.SetNormals(normalsWrapped);

            // Set the mesh output.
            access.SetItem(0, mesh);
        }
    }
}
