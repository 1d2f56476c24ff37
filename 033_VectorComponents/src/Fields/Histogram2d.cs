using System.Threading;
using Rhino.Geometry;

namespace VectorComponents.Fields
{
    /// <summary>
    /// Bar meshes over a grid of values.
    /// </summary>
    internal static class Histogram2d
    {
        /// <summary>
        /// One bar per grid cell: cell (i, j) covers x from i to i+1 and y from j to j+1 and rises
        /// from zero to its value (downwards for negative values), coloured with its colour. With
        /// sides the bars get walls, otherwise only their tops. Null if cancelled.
        /// </summary>
        public static Mesh Create(double[,] values, Eto.Drawing.Color[,] colours, bool sides, CancellationToken token)
        {
            var mesh = new Mesh();
            for (int i = 0; i < values.GetLength(0); i++)
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    if (token.IsCancellationRequested) return null;
                    double z = values[i, j];
                    var c = colours[i, j];
                    var colour = System.Drawing.Color.FromArgb(c.Ab, c.Rb, c.Gb, c.Bb);

                    int Corner(double x, double y, double h)
                    {
                        mesh.VertexColors.Add(colour);
                        return mesh.Vertices.Add(x, y, h);
                    }

                    mesh.Faces.AddFace(Corner(i, j, z), Corner(i + 1, j, z), Corner(i + 1, j + 1, z), Corner(i, j + 1, z));
                    if (!sides) continue;
                    var rim = new[] { (i, j), (i + 1, j), (i + 1, j + 1), (i, j + 1) };
                    for (int k = 0; k < 4; k++)
                    {
                        var (x0, y0) = rim[k];
                        var (x1, y1) = rim[(k + 1) % 4];
                        mesh.Faces.AddFace(Corner(x0, y0, 0.0), Corner(x1, y1, 0.0), Corner(x1, y1, z), Corner(x0, y0, z));
                    }
                }
            mesh.Normals.ComputeNormals();
            return mesh;
        }
    }
}
