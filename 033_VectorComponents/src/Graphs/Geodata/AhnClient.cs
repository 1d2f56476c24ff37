using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;

using Rhino.Geometry;

namespace VectorComponents.Graphs.Geodata
{
  /// <summary>
  /// Rijkswaterstaat AHN elevation model, served by the PDOK WCS in EPSG:28992 (CC0 1.0).
  /// </summary>
  internal static class AhnClient
  {
    public const string Source = "Actueel Hoogtebestand Nederland (AHN), Rijkswaterstaat";
    public const string Licence = "CC0 1.0 Universal";
    public const string Attribution = "Terrain heights from AHN, Rijkswaterstaat (CC0)";
    const string Service = "https://service.pdok.nl/rws/ahn/wcs/v1_0";

    /// <summary>
    /// Elevation grid covering the extents. Over very large extents the cell size is increased
    /// so the grid stays within maxCells cells along each side.
    /// </summary>
    public static HeightGrid DownloadGrid(double minX, double minY, double maxX, double maxY, double cellSize, int maxCells, System.Threading.CancellationToken token, Action<double> progress = null)
    {
      // Limits the grid side to maxCells. For a 10000 m extent, maxCells 1000 and cellSize 0.5,
      // the cell size becomes 10.
      cellSize = Math.Max(cellSize, Math.Max(maxX - minX, maxY - minY) / maxCells);
      int width = Math.Max(1, (int)Math.Ceiling((maxX - minX) / cellSize));
      int height = Math.Max(1, (int)Math.Ceiling((maxY - minY) / cellSize));
      // The extents are snapped to whole cells from the top-left corner (minX, maxY), which the
      // grid uses as its origin.
      maxX = minX + width * cellSize;
      minY = maxY - height * cellSize;
      string url = Service + "?service=WCS&version=2.0.1&request=GetCoverage&coverageId=dtm_05m&format=image/tiff" +
          "&subset=x(" + GeoHttp.Format(minX) + "," + GeoHttp.Format(maxX) + ")&subset=y(" + GeoHttp.Format(minY) + "," + GeoHttp.Format(maxY) + ")" +
          string.Format("&scalesize=x({0}),y({1})", width, height);

      var values = FloatTiff.Decode(GeoHttp.GetBytes(url, token, progress), out int w, out int h);
      // The cell size is recomputed from the returned width, so sampling stays correct if the
      // server sends a different raster size.
      return new HeightGrid(minX, maxY, (maxX - minX) / w, w, h, values);
    }

    /// <summary>
    /// Replace nodes whose WCS cell had no data with the mean of the remaining cells joined by an
    /// edge; repeating until nothing more can be filled. Returns the number of cells that were filled.
    /// </summary>
    public static int FillGaps(double[] z, int[] edgeFrom, int[] edgeTo)
    {
      // Adjacency is undirected. Every edge index must be below z.Length.
      var neighbours = new List<int>[z.Length];
      for (int i = 0; i < z.Length; i++) neighbours[i] = new List<int>(4);
      for (int e = 0; e < edgeFrom.Length; e++)
      {
        neighbours[edgeFrom[e]].Add(edgeTo[e]);
        neighbours[edgeTo[e]].Add(edgeFrom[e]);
      }
      var gaps = Enumerable.Range(0, z.Length).Where(i => double.IsNaN(z[i])).ToArray();
      if (gaps.Length == 0) return 0;

      // Fill from the outside inwards so every synthetic cell still anchors to measured terrain
      bool changed = true;
      while (changed)
      {
        changed = false;
        // Fills are collected first and applied after the scan, so each pass reads only values
        // from before it. This makes each pass advance exactly one ring inwards.
        var fills = new List<(int index, double value)>();
        foreach (int node in gaps)
        {
          if (!double.IsNaN(z[node])) continue;
          double[] known = neighbours[node].Where(j => !double.IsNaN(z[j])).Select(j => z[j]).ToArray();
          if (known.Length > 0) fills.Add((node, known.Average()));
        }
        foreach (var (node, value) in fills)
        {
          z[node] = value;
          changed = true;
        }
      }
      // Smooth the filled cells by repeatedly averaging their neighbours
      for (int pass = 0; pass < 200; pass++)
      {
        // Gauss–Seidel style smoothing in place. Measured nodes are never changed and act as fixed
        // boundary values.
        foreach (int node in gaps)
          if (neighbours[node].Count > 0) z[node] = neighbours[node].Average(j => z[j]);
      }
      // Gaps with no path to measured terrain are still NaN here and are set to 0.
      for (int i = 0; i < z.Length; i++)
      {
        if (double.IsNaN(z[i])) z[i] = 0;
      }
      // The count includes gaps forced to 0 as well as those interpolated.
      return gaps.Length;
    }
  }
}
