/*
 * Reads one vertex from a mesh and returns its position. It also returns the vertex normal and
 * colour when the mesh stores exactly one of each per vertex. The index is checked against the
 * vertex count before any lookup, and the point found is reused as the display anchor attached to
 * the normal.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;

namespace MeshComponents.Topology
{
    [IoId("00000000-b8c0-4cd2-87cf-d21e27937897")]
    [Author("ObleDor")]
    public sealed class MeshVertex : Component
    {
        public MeshVertex() : base(new Nomen(
            "Mesh Vertex", 
            "Extract the location, normal direction, and colour of a specific mesh vertex.", 
             "Mesh", "Topology", 10, (Rank)43))
        {
        }

        public MeshVertex(IReader reader) : base(reader) { }
        protected override void AddInputs(InputAdder inputs)
        {
            // The default input is a flat grid of 2 by 2 faces on the world XY plane, spanning -1
            // to 1 in both directions.
            inputs.AddMesh("Mesh", "Ms", "Mesh for vertex extraction.",
                access: Grasshopper2.Parameters.Access.Item).Set(Mesh.CreateFromPlane(Plane.WorldXY, 
                new Interval(-1, 1), new Interval(-1, 1), 2, 2));
            inputs.AddInteger("Vertex Index", "Vi", "Index of mesh vertex to extract.").Set(0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPoint("Vertex Point", "Vp", "Location of vertex.");
            outputs.AddVector("Vertex Normal", "Vn", "Normal direction of vertex, if available.");
            outputs.AddColour("Vertex Colour", "Vc", "Colour of vertex, if available.");
        }
        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Mesh mesh);
            access.GetItem(1, out int index);

            // Rejects indices outside 0 to Count - 1 before they reach the vertex, normal or
            // colour lists; the default grid has 9 vertices, so 0 to 8 pass.
            access.VerifyDomain(index, (0, mesh.Vertices.Count - 1), "vertex index");
            var point = mesh.Vertices.Point3dAt(index);
            access.SetItem(0, point);

            // Normals and colours are read only when their lists are exactly as long as the vertex
            // list, so the same index maps to them; otherwise those outputs are left unset.
            if (mesh.Normals.Count == mesh.Vertices.Count)
            {
                // The metadata anchors the normal vector at the vertex location for display.
                var meta = MetaData.Empty.Add(StandardNames.Display.Anchor, point);
                access.SetPear(1, Pear<Vector3d>.Create(mesh.Normals[index].To3d(), meta));
            }

            if (mesh.VertexColors.Count == mesh.Vertices.Count)
                access.SetItem(2, Colour.FromEto(mesh.VertexColors[index].ToEto()));
        }
    }
}
