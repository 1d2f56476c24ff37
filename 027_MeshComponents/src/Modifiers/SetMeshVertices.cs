/*
 * Moves mesh vertices to new locations taken from a point list that is matched to vertices by
 * index. Process rejects lists shorter than the vertex count and passes the mesh through unchanged
 * when every entry is null. Otherwise it edits a duplicate: null entries leave their vertex in
 * place, valid points move it, and invalid points mark the vertex for removal once the loop is
 * done. Normals are then rebuilt if the boolean input asks for it.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System.Collections.Generic;

namespace MeshComponents.Modifiers
{
    [IoId("00000000-7bc7-4cc0-822a-8750013d0d7c")]
    [Author("AlexW")]
    public sealed class SetMeshVertices : Component
    {
        public SetMeshVertices()
            : base
        (
            new Nomen
            (
                "Set Mesh Vertices",
                "Change the vertex locations of an existing mesh.",
                "Mesh",
                "Modifiers",
                40,
                Rank.Normal
            )
        )
        {
        }

        public SetMeshVertices(IReader reader)
            : base(reader)
        {
        }

        /// <summary>
        /// The example mesh has 2 faces per side, giving a 3×3 grid of 9 vertices that matches the
        /// nine example points one for one.
        /// </summary>
        protected override void AddInputs(InputAdder inputs)
        {
            // An example input mesh.
            inputs.AddMesh("Mesh", "Ms", "Mesh to modify.", Access.Item).Set(Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-1.0, 1.0), new Interval(-1.0, 1.0), 2, 2));

            // An example input point list.
            inputs.AddPoint("Locations", "Lc", "New vertex locations.", Access.Twig).Set
            (
                new Point3d(2.0, 0.0, 0.0),
                new Point3d(3.0, 0.0, 0.4),
                new Point3d(4.0, 0.0, 0.2),
                new Point3d(2.0, 1.0, 0.2),
                new Point3d(3.0, 1.0, 0.0),
                new Point3d(4.0, 1.0, 0.4),
                new Point3d(2.0, 2.0, 0.4),
                new Point3d(3.0, 2.0, 0.2),
                new Point3d(4.0, 2.0, 0.0)
            );

            // A normals recompute toggle.
            inputs.AddBoolean("Recompute Normals", "Rn", "Recompute the normals of the mesh to reflect the change in shape.", ("Recompute", "Recompute normals based on new shape."), ("Retain", "Retain the existing normals."), Access.Item).Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Mesh with modified vertices.");
        }

        protected override void Process(IDataAccess access)
        {
            // Get inputs.
            access.GetItem(0, out Mesh mesh);
            access.GetTwig(1, out Twig<Point3d> pointsTwig);
            // The two-state boolean defaults to true, so vertex normals are rebuilt unless the
            // user picks Retain.
            access.GetItem(2, out bool recomputeNormals);

            // Check number of vertices.
            if (pointsTwig.LeafCount < mesh.Vertices.Count)
            {
                // Only shorter lists are rejected. A longer list is accepted, and its extra points
                // are ignored because the loop below stops at the vertex count.
                access.AddError("Input mismatch.", "The point input list must have the same length as the mesh vertex list.");
                return;
            }

            // All points removed.
            if (pointsTwig.LeafCount == pointsTwig.NullCount)
            {
                // When every entry is null, nothing would move, so the original mesh is output
                // without making a duplicate.
                access.SetItem(0, mesh);
                return;
            }

            // Duplicate mesh and start changing points.
            mesh = mesh.DuplicateMesh();
            // The set is created only when the first invalid point appears, so the usual case
            // allocates nothing.
            HashSet<int> verticesRemoved = null;
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                // A null entry leaves vertex i at its current position.
                if (!pointsTwig.NullAt(i))
                {
                    Point3d point = pointsTwig.ItemAt(i);
                    // A point that is not valid does not move the vertex; instead, the vertex
                    // index is queued for removal.
                    if (!point.IsValid)
                    {
                        if (verticesRemoved == null)
                            verticesRemoved = new HashSet<int>();
                        // Removal waits until after the loop because deleting now would shift
                        // later vertex indices out of step with the point list.
                        verticesRemoved.Add(i);
                        continue;
                    }

                    // Only vertex i is replaced, and faces keep referencing it by the same index.
                    mesh.Vertices.SetVertex(i, point);
                }
            }

            // Remove the invalid ones.
            if (verticesRemoved != null)
                mesh.Vertices.Remove(verticesRemoved, true);

            // Recompute normals.
            if (recomputeNormals)
                mesh.RebuildNormals();

            // Set the mesh output.
            access.SetItem(0, mesh);
        }
    }
}
