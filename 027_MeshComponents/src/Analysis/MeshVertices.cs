/*
 * Extracts vertex locations, vertex normals and vertex colours from a single mesh into three twigs
 * indexed by vertex. When the mesh does not hold one normal per vertex, normals are recomputed on
 * a copy, so the input mesh is never changed. Colours are output only when every vertex has one.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;
using Rhino.Collections;
using Rhino.Display;
using Rhino.Geometry;

namespace MeshComponents.Analysis
{
    [IoId("00000000-85fa-4416-8bf7-e9634a86a3a6")]
    [Author("ElenaV")]
    public sealed class MeshVertices : Component
    {
        public MeshVertices()
        : base(new Nomen("Mesh Vertices", "Extract the vertices, normals and per-vertex colours of a mesh.", "Mesh", "Analysis", 20, (Rank)43))
        {
        }

        public MeshVertices(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddMesh("Mesh", "Ms", "Mesh whose vertices to extract.", Access.Item);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Vertices", "Vx", "Vertex locations.", Access.Twig);
            outputs.AddVector("Normals", "Nr", "Vertex normals.", Access.Twig);
            outputs.AddColour("Colours", "Cl", "Vertex colours.", Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs.
            access.GetItem(0, out Mesh mesh);

            // Recompute normals if necessary.
            if (mesh.Normals.Count != mesh.Vertices.Count)
            {
                // Duplicating first stops ComputeNormals from altering the mesh shared with
                // upstream components.
                mesh = mesh.DuplicateMesh();
                mesh.Normals.ComputeNormals();
            }

            // Convert RhinoCommon VertexNormalList to Vector3d[].
            Vector3d[] normals = new Vector3d[mesh.Normals.Count];
            for (int i = 0; i < normals.Length; i++)
            {
                // To3d converts each stored normal into a Vector3d for the output.
                normals[i] = mesh.Normals[i].To3d();
            }

            // Convert RhinoCommon VertexColorList to Grasshopper2 Colour[].
            Colour[] colours = new Colour[0];
            // A partial or missing colour list gives an empty Colours twig rather than one that
            // does not line up with the vertices.
            if (mesh.VertexColors.Count == mesh.Vertices.Count)
            {
                colours = new Colour[mesh.Vertices.Count];
                for (int i = 0; i < colours.Length; i++)
                {
                    colours[i] = (Colour)mesh.VertexColors[i];
                }
            }

            // Output.
            access.SetTwig(0, mesh.Vertices.ToPoint3dArray());
            access.SetTwig(1, normals);
            access.SetTwig(2, colours);
        }
    }
}
