/*
 * Turns a data tree of point rows into grid meshes, one mesh per run of compatible branches.
 * Process scans the branches in order and grows a run while each next branch has the same path
 * length, the same point count and the same penultimate path index. It hands each run of two or
 * more rows to CreateGridMesh. CreateGridMesh borrows the topology of a flat plane mesh and writes
 * the input points into its vertices row by row. It then copies seam vertices when closing and
 * drops vertices for null or invalid points. The first and last path of each mesh go to a parallel
 * text output.
 */
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace MeshComponents.Freeform
{
    [IoId("00000000-71b0-4ccf-bc4a-a5108314745c")]
    [Author("ObleDor")]
    public sealed class MeshFromGrid : Component
    {
        public MeshFromGrid() : base(new Nomen("Mesh From Grid", "Create a mesh out of multiple rows of points.", "Mesh", "Freeform", 3, (Rank)10))
        {
        }

        public MeshFromGrid(IReader reader) : base(reader)
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddPoint("Points", "Pt", "Sequential rows of points. When the number of points in a subsequent row changes, a new grid is started. When the penultimate integer in the tree path of a point list changes, this also signals the start of a new grid.", Grasshopper2.Parameters.Access.Tree);
            inputs.AddBoolean("Close U", "Cu", "Open or close the mesh in the U direction.", ("Close", "Close the mesh."), ("Open", "Do not close the mesh.")).Set(false);
            inputs.AddBoolean("Close V", "Cv", "Open or close the mesh in the V direction.", ("Close", "Close the mesh."), ("Open", "Do not close the mesh.")).Set(false);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddMesh("Mesh", "Ms", "Mesh based on point rows.", Grasshopper2.Parameters.Access.Twig);
            outputs.AddText("Paths", "Pt", "Ranges of paths that were used to create each mesh.", Grasshopper2.Parameters.Access.Twig);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetTree(0, out Tree<Point3d> pointTree);
            access.GetItem(1, out bool closeU);
            access.GetItem(2, out bool closeV);

            List<Pear<Mesh>> meshes = new List<Pear<Mesh>>();
            List<string>     pathInfo = new List<string>();

            // i is advanced inside the body: by one after a rejected branch, or to j past a whole
            // run, so each branch is looked at once as a possible run start.
            for (int i = 0; i < pointTree.PathCount;)
            {
                Path startPath = pointTree.Paths[i];
                Path endPath = startPath;

                int width = pointTree.Twigs[i].LeafCount;
                // A row needs two points to span at least one column of faces.
                if (width < 2)
                {
                    access.AddWarning("Insufficient Points", $"Path '{startPath}' was skipped because grid rows must contain at least two points.");
                    i++;
                    continue;
                }

                int j;
                // When this loop ends, j is one past the last branch of the run, so the run covers
                // branches i to j-1, and endPath holds that last branch.
                for (j = i + 1; j < pointTree.PathCount; j++)
                {
                    Path p = pointTree.Paths[j];
                    if (p.Length != startPath.Length)
                        break;

                    int w = pointTree.Twigs[j].LeafCount;
                    // The penultimate index is compared only when the path has one, so
                    // single-index paths such as {0}, {1}, {2} join one grid when their point
                    // counts agree.
                    if (width != w || p.Length > 1 && p[^2] != startPath[^2])
                        break;

                    endPath = p;
                }

                // endPath never advanced, so the very next branch broke the run; only this branch
                // is skipped, and the next one may still start a grid.
                if (startPath == endPath)
                {
                    access.AddWarning("Lone Path", $"The path '{startPath}' did not match up with its neighbour.");
                    i++;
                    continue;
                }

                Pear<Mesh>? mesh = CreateGridMesh(pointTree, i, j, closeU, closeV);
                if (mesh is not null)
                {
                    meshes.Add(mesh);
                    pathInfo.Add($"{startPath} → {pointTree.Paths[j-1]}");
                }

                i = j;
            }

            access.SetTwig(0, Garden.TwigFromPears(meshes));
            access.SetTwig(1, Garden.TwigFromValues(pathInfo.ToArray()));
        }

        private static Pear<Mesh>? CreateGridMesh(Tree<Point3d> tree, int p0, int p1, bool closeU, bool closeV)
        {
            // An open direction has one face fewer than it has points; a closed direction keeps
            // the full count so an extra face column or row joins back to the start. Example: 3
            // rows of 4 points, open, gives 3 by 2 faces and 4 by 3 vertices; with Close U it
            // gives 4 by 2 faces and 5 by 3 vertices, the fifth column copied from the first.
            int width = tree.Twigs[p0].LeafCount;
            int height = p1 - p0;
            if (!closeU)
                width--;
            if (!closeV)
                height--;

            var skips = new List<int>();

            // The plane only supplies vertex and face topology; every vertex position is
            // overwritten or removed below, so the interval sizes do not matter.
            Mesh mesh = Mesh.CreateFromPlane(Plane.WorldXY, new Interval(-100, 100), new Interval(-100,100), width, height);
            // Keeps the input coordinates at double precision rather than single-precision floats.
            mesh.Vertices.UseDoublePrecisionVertices = true;

            for (int i = p0; i < p1; i++)
            {
                Twig<Point3d> twig = tree.Twigs[i];
                for (int j = 0; j < twig.LeafCount; j++)
                {
                    // The plane mesh lays out vertices row by row with width + 1 per row; e.g.
                    // width 3, third branch of the run (row 2), point 1 gives 4 * 2 + 1 = 9.
                    int index = (width + 1) * (i - p0) + j;

                    if (twig.NullAt(j))
                    {
                        skips.Add(index);
                        continue;
                    }

                    Point3d point = twig.ItemAt(j);
                    if (!point.IsValid)
                    {
                        skips.Add(index);
                        continue;
                    }

                    mesh.Vertices.SetVertex(index, point);
                }
            }

            // The extra last column of each row takes the position of that row's first vertex, or
            // is skipped as well when the first vertex was skipped.
            if (closeU)
                for (int r = 0; r <= height; r++)
                {
                    int first = (width + 1) * r;
                    if (skips.Contains(first))
                        skips.Add(first + width);
                    else
                        mesh.Vertices.SetVertex(first + width, mesh.Vertices.Point3dAt(first));
                }

            // In the same way the extra last row copies row 0, whose vertex c has index c.
            if (closeV)
                for (int c = 0; c <= width; c++)
                {
                    int last = (width + 1) * height + c;
                    if (skips.Contains(c))
                        skips.Add(last);
                    else
                        mesh.Vertices.SetVertex(last, mesh.Vertices.Point3dAt(c));
                }

            // Deletes the vertices of null or invalid points, together with any seam copies made
            // of them.
            if (skips.Count > 0)
                mesh.Vertices.Remove(skips, true);

            // The copied seam vertices sit exactly on their originals, and merging them fuses the
            // seam into shared vertices.
            if (closeU || closeV)
                mesh.Vertices.CombineIdentical(true, true);

            mesh.RebuildNormals();
            return Garden.Pear(mesh);
        }


    }
}
