using System;
using System.Linq;

using Rhino;
using Rhino.Geometry;

using GrasshopperIO;
using Grasshopper2.UI;
using Grasshopper2.Types;
using Grasshopper2.Types.Numeric;
using Grasshopper2.Parameters;
using Grasshopper2.Components;

using Grasshopper2.Types.Graphs;

namespace VectorComponents.Graphs.Geodata
{
  /// <summary>
  /// Holds a north-up, row-major elevation raster whose row 0 lies at MaxY and column 0 at MinX,
  /// with square cells of CellSize, and interpolates heights from it. Values is not checked against
  /// Width times Height.
  /// </summary>
  internal sealed class HeightGrid
  {
    public HeightGrid(double minX, double maxY, double cellSize, int width, int height, float[] values)
    {
      MinX = minX;
      MaxY = maxY;
      CellSize = cellSize;
      Width = width;
      Height = height;
      Values = values;
    }

    public double MinX { get; }
    public double MaxY { get; }
    public double CellSize { get; }
    public int Width { get; }
    public int Height { get; }
    public float[] Values { get; }

    /// <summary>
    /// Bilinear sample at a coordinate of the grid; cells without a height are ignored and blended out.
    /// </summary>
    public double Sample(double x, double y)
    {
      // The 0.5 offset puts sample positions at cell centres: with MinX 0 and CellSize 1, x 1.5
      // gives fx 1.0, which is exactly column 1.
      double fx = (x - MinX) / CellSize - 0.5;
      double fy = (MaxY - y) / CellSize - 0.5;
      int px = (int)Math.Floor(fx), py = (int)Math.Floor(fy);
      double tx = fx - px, ty = fy - py;
      double sum = 0, weight = 0;
      for (int v = 0; v <= 1; v++)
      {
        for (int u = 0; u <= 1; u++)
        {
          // Indices are clamped, so points outside the grid take the nearest edge cells.
          int cx = Math.Min(Math.Max(px + u, 0), Width - 1);
          int cy = Math.Min(Math.Max(py + v, 0), Height - 1);
          float value = Values[cy * Width + cx];
          if (float.IsNaN(value)) continue;
          double w = (u == 0 ? 1 - tx : tx) * (v == 0 ? 1 - ty : ty);
          sum += w * value;
          weight += w;
        }
      }
      // Weights of NaN cells are dropped and the rest are renormalised; if all four cells are NaN,
      // the result is NaN.
      return weight > 1e-9 ? sum / weight : double.NaN;
    }
  }
}
