/*
 * Builds a grid of hexagon cells on a plane. Cell indices come from the integer bounds of two
 * count intervals, and the cell size is converted from the chosen metric into a circumradius. The
 * static Create overloads build each cell outline and collect the distinct corner points, tagging
 * cells and corners with integer U and V metadata. Process then emits both lists flat, or grouped
 * into rows or columns by that metadata, according to the Structure setting inherited from
 * StructuredGridComponent.
 */
using System;
using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Parameters.Standard;
using Rhino.Geometry;

namespace VectorComponents.Distribution;

[IoId("00000000-f846-4927-862e-d736c9420975")]
[Author("ObleDor")]
public sealed class HexagonGrid : StructuredGridComponent
{
  public HexagonGrid()
    : base(new Nomen("Hexagon Grid", "Generate a two-dimensional grid consisting of regular hexagons.", "Vector", "Spread"))
  {
  }

  public HexagonGrid(IReader reader)
    : base(reader)
  {
  }

  protected override void AddInputs(InputAdder inputs)
  {
    _ = inputs.AddPlane("Plane", "Pl", "Grid origin and orientation plane.").Set(new[] { Plane.WorldXY });
    _ = inputs.AddInterval("X Count", "Nx", "Integral number of cells in the grid X direction.").Set(new[] { new Interval(-3.0, 3.0) });
    _ = inputs.AddInterval("Y Count", "Ny", "Integral number of cells in the grid Y direction.").Set(new[] { new Interval(-3.0, 3.0) });
    _ = inputs.AddNumber("Size", "Sz", "Size value for hexagon cells.").Set(new[] { 1.0 });
    _ = inputs.AddEnum("Metric", "Mt", "Size metric to apply.", HexagonSizeMetric.Edge);
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    _ = outputs.AddPoint("Points", "Pt", "Points on the grid. Point structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig).Display = ObjectDisplay.Hidden;
    _ = outputs.AddPolyline("Cells", "Cl", "Grid cell outlines. Cell structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig);
  }

  /// <summary>
  /// Both the point output and the cell output follow the structuring choice.
  /// </summary>
  protected override IEnumerable<int> StructureOutputIndices
  {
    get
    {
      yield return 0;
      yield return 1;
    }
  }

  protected override void Process(IDataAccess access)
  {
    _ = access.GetItem(0, out Plane plane);
    _ = access.GetItem(1, out Interval x);
    _ = access.GetItem(2, out Interval y);
    _ = access.GetItem(3, out double size);
    _ = access.GetItem(4, out HexagonSizeMetric metric);
    // cellRadius is the circumradius, which for a regular hexagon equals the edge length, so the
    // Edge metric needs no conversion.
    var cellRadius = size;
    switch (metric)
    {
      case HexagonSizeMetric.Area:
      {
        // Area equals (3√3/2)·r², solved here for r; for example, an area of 10 gives r ≈ 1.962.
        cellRadius = Math.Sqrt(size * 2.0 / (3.0 * Math.Sqrt(3.0)));
        break;
      }
      case HexagonSizeMetric.Perimeter:
      {
        // The perimeter is six edges, each of length r.
        cellRadius = size / 6.0;
        break;
      }
      case HexagonSizeMetric.Spacing:
      {
        // Adjacent cell centres lie √3·r apart, so r = spacing/√3.
        cellRadius *= Math.Sqrt(1.0 / 3.0);
        break;
      }
      case HexagonSizeMetric.Apothem:
      {
        // The apothem is r·√3/2, so r = apothem·2/√3.
        cellRadius *= Math.Sqrt(4.0 / 3.0);
        break;
      }
    }
    Create(plane, cellRadius, x, y, out var nodes, out var cells);
    switch (Structure)
    {
      case GridStructure.Flat:
      {
        access.SetTwig(0, Garden.TwigFromPears(nodes));
        access.SetTwig(1, Garden.TwigFromPears(cells));
        return;
      }
      case GridStructure.Rows:
      {
        // For rows, items are grafted into branches by their V metadata. The iteration index is
        // prefixed so that trees from different input sets keep separate paths.
        var nodeTree = Garden.TreeFromTwigs(nodes.GraftIntegersInMetaData("V"));
        var cellTree = Garden.TreeFromTwigs(cells.GraftIntegersInMetaData("V"));
        access.SetTree(0, nodeTree.WithPathPrefix(access.Index));
        access.SetTree(1, cellTree.WithPathPrefix(access.Index));
        return;
      }
      case GridStructure.Columns:
      {
        // Columns work the same way as rows but are keyed on U.
        var nodeTree = Garden.TreeFromTwigs(nodes.GraftIntegersInMetaData("U"));
        var cellTree = Garden.TreeFromTwigs(cells.GraftIntegersInMetaData("U"));
        access.SetTree(0, nodeTree.WithPathPrefix(access.Index));
        access.SetTree(1, cellTree.WithPathPrefix(access.Index));
        return;
      }
    }
  }

  internal static void Create(Plane plane, double radius, Interval x, Interval y, out List<Pear<Point3d>> nodes, out List<Pear<Polyline>> cells)
  {
    // Floor and ceiling widen fractional bounds outward, and both ends are inclusive, so the
    // default −3 to 3 gives 7 columns by 7 rows.
    int m = (int)Math.Floor(x.Min);
    int n = (int)Math.Ceiling(x.Max);
    int j = (int)Math.Floor(y.Min);
    int p = (int)Math.Ceiling(y.Max);
    nodes = new List<Pear<Point3d>>();
    cells = new List<Pear<Polyline>>();
    // Neighbouring cells share corners, and the rounded-coordinate key lets each shared corner be
    // emitted once, by the first cell that reaches it.
    var check = new HashSet<string>();
    // These are per-corner metadata offsets indexed by corner k, which sits at 60k degrees. h adds
    // 1 to U for the three right-hand corners, and cod1 and cod2 give the offset from 2v for even
    // and odd columns. For example, corner 0 of cell (0,0) and corner 4 of cell (1,0) are the same
    // point, and both work out to U=1, V=1.
    var h = new[] { 1, 1, 0, 0, 0, 1 };
    var cod1 = new[] { 1, 2, 2, 1, 0, 0 };
    var cod2 = new[] { 2, 3, 3, 2, 1, 1 };
    for (int u = m; u <= n; u++)
    {
      for (int v = j; v <= p; v++)
      {
        var meta = MetaData.Empty.Add("U", u).Add("V", v);
        var poly = Create(plane, radius, u, v);
        bool isodd = u % 2 != 0;
        cells.Add(Pear<Polyline>.Create(poly, meta));
        // Count - 1 skips the closing point, which repeats corner 0.
        for (int k = 0; k < poly.Count - 1; k++)
        {
          var node = poly[k];
          // Rounding to 8 decimals absorbs floating-point noise between cells, and adding 0.0
          // turns −0.0 into 0.0 so both zeros format the same way.
          string key = $"{Math.Round(node.X, 8) + 0.0:0.00000000},{Math.Round(node.Y, 8) + 0.0:0.00000000},{Math.Round(node.Z, 8) + 0.0:0.00000000}";
          if (check.Add(key))
          {
            var codom = isodd ? cod2 : cod1;
            meta = MetaData.Empty.Add("U", u + h[k]).Add("V", (2 * v) + codom[k]);
            nodes.Add(Pear<Point3d>.Create(node, meta));
          }
        }
      }
    }
  }

  internal static Polyline Create(Plane plane, double radius, int column, int row)
  {
    // Columns step 1.5r along plane X and rows step √3·r along Y. Odd columns move up half a row
    // so that they nest between even columns.
    double rowspace = 1.5 * radius;
    double colspace = Math.Sqrt(3.0) * radius;
    double x = column * rowspace;
    double y = row * colspace;
    if (column % 2 != 0)
    {
      y += colspace * 0.5;
    }
    var poly = new Polyline(7);
    for (int i = 0; i < 6; i++)
    {
      // Corners start at angle 0, which puts a corner on the local X axis and makes the top and
      // bottom edges parallel to X.
      double t = (2.0 * Math.PI) * ((double)i / 6.0);
      double xx = x + (radius * Math.Cos(t));
      double yy = y + (radius * Math.Sin(t));
      poly.Add(plane.PointAt(xx, yy));
    }
    // Repeating the first corner closes the outline, giving seven points in total.
    poly.Add(poly[0]);
    return poly;
  }
}
