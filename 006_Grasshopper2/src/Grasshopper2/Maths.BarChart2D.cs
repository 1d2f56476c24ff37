using System;
using System.Threading;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Rhino.Geometry;

namespace Grasshopper2
{
  public static partial class Maths
  {
    /// <summary>
    /// A grid of bars standing on the world XY plane: bar (i, j) covers the unit cell from (i, j) to
    /// (i + 1, j + 1) and rises to its height (or sinks, for negative heights). NaN heights have no bar.
    /// </summary>
    public sealed class BarChart2D
    {
      private readonly double[,] _heights;
      private readonly Color[,] _colours;

      /// <param name="heights">Bar heights, one per cell.</param>
      /// <param name="colours">Bar colours, one per cell, or null for a mesh without colours.</param>
      public BarChart2D(double[,] heights, Color[,] colours)
      {
        _heights = heights ?? throw new ArgumentNullException(nameof(heights));
        _colours = colours;
      }

      /// <summary>
      /// Every bar as a top face and four sides, each face with its own vertices.
      /// </summary>
      /// <param name="polish">Lighten or darken each face by its orientation towards a fixed light.</param>
      /// <param name="shade">Darken the parts of faces that neighbouring bars cover or overshadow.</param>
      public Mesh ToMesh(bool polish, bool shade, CancellationToken token)
      {
        var mesh = new Mesh();
        int nx = _heights.GetLength(0);
        int ny = _heights.GetLength(1);

        for (int i = 0; i < nx; i++)
        {
          token.ThrowIfCancellationRequested();
          for (int j = 0; j < ny; j++)
          {
            double h = _heights[i, j];
            if (double.IsNaN(h) || double.IsInfinity(h))
              continue;

            double z0 = Math.Min(0.0, h);
            double z1 = Math.Max(0.0, h);
            var colour = _colours?[i, j] ?? Colors.White;

            // Top face, counter-clockwise seen from above.
            AddFace(mesh, colour, polish, shade, new Vector3d(0, 0, 1), i, j, h,
              new Point3d(i, j, h), new Point3d(i + 1, j, h), new Point3d(i + 1, j + 1, h), new Point3d(i, j + 1, h));
            if (z1 - z0 <= 0.0)
              continue;

            // Sides, each seen from outside: -y, +x, +y, -x.
            AddFace(mesh, colour, polish, shade, new Vector3d(0, -1, 0), i, j - 1, h,
              new Point3d(i, j, z0), new Point3d(i + 1, j, z0), new Point3d(i + 1, j, z1), new Point3d(i, j, z1));
            AddFace(mesh, colour, polish, shade, new Vector3d(1, 0, 0), i + 1, j, h,
              new Point3d(i + 1, j, z0), new Point3d(i + 1, j + 1, z0), new Point3d(i + 1, j + 1, z1), new Point3d(i + 1, j, z1));
            AddFace(mesh, colour, polish, shade, new Vector3d(0, 1, 0), i, j + 1, h,
              new Point3d(i + 1, j + 1, z0), new Point3d(i, j + 1, z0), new Point3d(i, j + 1, z1), new Point3d(i + 1, j + 1, z1));
            AddFace(mesh, colour, polish, shade, new Vector3d(-1, 0, 0), i - 1, j, h,
              new Point3d(i, j + 1, z0), new Point3d(i, j, z0), new Point3d(i, j, z1), new Point3d(i, j + 1, z1));
          }
        }

        mesh.Normals.ComputeNormals();
        return mesh;
      }

      // The light comes from above, to the front right.
      private static readonly Vector3d Light = new Vector3d(1, 2, 3) / Math.Sqrt(14.0);

      /// <summary>
      /// Adds one quad. For a side face (ni, nj) is the neighbouring cell it faces; for the top face it
      /// is the bar's own cell.
      /// </summary>
      private void AddFace(Mesh mesh, Color colour, bool polish, bool shade, Vector3d normal, int ni, int nj, double h,
        Point3d a, Point3d b, Point3d c, Point3d d)
      {
        int index = mesh.Vertices.Count;
        foreach (var point in new[] { a, b, c, d })
        {
          mesh.Vertices.Add(point);
          if (_colours is null)
            continue;

          double factor = 1.0;
          if (polish)
            factor *= 0.6 + 0.4 * Math.Max(0.0, normal * Light);
          if (shade)
            factor *= normal.Z > 0 ? TopExposure(point, h) : SideExposure(ni, nj, point.Z);
          mesh.VertexColors.Add(Scale(colour, factor).ToGdi());
        }
        mesh.Faces.AddFace(index, index + 1, index + 2, index + 3);
      }

      /// <summary>
      /// The height of a cell, zero outside the grid or where there is no bar.
      /// </summary>
      private double HeightAt(int i, int j)
      {
        if (i < 0 || j < 0 || i >= _heights.GetLength(0) || j >= _heights.GetLength(1))
          return 0.0;
        double h = _heights[i, j];
        return double.IsNaN(h) || double.IsInfinity(h) ? 0.0 : h;
      }

      /// <summary>
      /// A side vertex covered by the neighbouring bar is in its shadow; one on the ground is darkened too.
      /// </summary>
      private double SideExposure(int ni, int nj, double z)
      {
        double neighbour = HeightAt(ni, nj);
        bool covered = neighbour != 0.0 && z >= Math.Min(0.0, neighbour) && z <= Math.Max(0.0, neighbour);
        double factor = covered ? 0.5 : 1.0;
        return z == 0.0 ? 0.8 * factor : factor;
      }

      /// <summary>
      /// A top corner loses light for each of the cells around it that rises above this bar.
      /// </summary>
      private double TopExposure(Point3d corner, double h)
      {
        int ci = (int)Math.Round(corner.X);
        int cj = (int)Math.Round(corner.Y);
        int higher = 0;
        for (int i = ci - 1; i <= ci; i++)
          for (int j = cj - 1; j <= cj; j++)
            if (HeightAt(i, j) > h)
              higher++;
        return 1.0 - 0.15 * higher;
      }

      private static Color Scale(Color colour, double factor)
      {
        float f = (float)factor;
        return new Color(Math.Min(1f, colour.R * f), Math.Min(1f, colour.G * f), Math.Min(1f, colour.B * f), colour.A);
      }
    }
  }
}
