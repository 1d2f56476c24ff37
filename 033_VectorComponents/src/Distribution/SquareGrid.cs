/*
 * Builds a grid of square cells on a plane and also holds the shared helpers that RectangleGrid
 * reuses. In Process, each count interval is divided by DivideInteger into whole-number positions
 * plus any fractional ends. The positions are scaled by Size and passed to Create. Create returns
 * nodes, cells and full-length lines, each tagged with integer column and row indices. The
 * Structure setting then chooses whether nodes and cells are emitted flat or grafted by one of
 * those indices.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VectorComponents.Distribution
{
  /// <summary>
  /// Distribution component that generates a square grid.
  /// </summary>
  [IoId("00000000-c26e-4eaa-bd23-39983d3ecf2c")]
  [Author("MarcoV")]
  public sealed class SquareGrid : ModularGridComponent
  {
    /// <summary>
    /// These are the metadata keys: U holds the column index along X and V holds the row index
    /// along Y. The grafting in both grid components looks them up by these names.
    /// </summary>
    public const string ColumnName = "U";
    public const string RowName = "V";

    /// <summary>
    /// Create a new instance of this component.
    /// </summary>
    public SquareGrid() : base(new Nomen("Square Grid", "Generate a two-dimensional grid consisting of equally spaced perpendicular lines.", "Vector", "Spread", 0, Rank.Important))
    {
    }

    /// <inheritdoc/>
    public SquareGrid(IReader reader) : base(reader) { }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddPlane("Plane", "Pl", "Grid origin and orientation plane.")
        .Set(Plane.WorldXY);
      inputs.RegularAdder.AddInterval("X Count", "Nx", "Number of cells in the grid X direction.")
        .Set(new Interval(-5.0, 5.0));
      inputs.RegularAdder.AddInterval("Y Count", "Ny", "Number of cells in the grid Y direction.")
        .Set(new Interval(0.0, 4.5));
      inputs.RegularAdder.AddNumber("Size", "Sz", "Width and height of square cells.")
        .Set(1.0);
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      ((DocumentObject)outputs.RegularAdder.AddPoint("Points", "Pt", "Points on the grid. Point structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig)).Display = ObjectDisplay.Visible;
      outputs.RegularAdder.AddRectangle("Cells", "Cl", "Grid cell outlines. Cell structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig);
      outputs.AddHiddenLine("X Lines", "Lx", "Lines in the grid X direction.", "Grid Elements", OpenColor.Teal6, Access.Twig);
      outputs.AddHiddenLine("Y Lines", "Ly", "Lines in the grid Y direction.", "Grid Elements", OpenColor.Yellow7, Access.Twig);
    }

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
      access.GetItem(0, out Plane plane);
      access.GetItem(1, out Interval itX);
      access.GetItem(2, out Interval itY);
      access.GetItem(3, out double size);

      if (Math.Abs(itX.Length) < 1e-12)
      {
        access.AddError("Invalid Width", "The width of the grid must be significantly bigger than zero.");
        return;
      }

      if (Math.Abs(itY.Length) < 1e-12)
      {
        access.AddError("Invalid Height", "The height of the grid must be significantly bigger than zero.");
        return;
      }

      // A single Size scales both axes, so the cells are square. With the defaults, (-5,5) and
      // (0,4.5) give 11 X positions and 6 Y positions (0..4 plus 4.5), which makes 10 × 5 cells.
      double[] x = DivideInteger(itX.T0, itX.T1);
      double[] y = DivideInteger(itY.T0, itY.T1);
      for (int i = 0; i < x.Length; i++)
        x[i] *= size;
      for (int i = 0; i < y.Length; i++)
        y[i] *= size;

      Create(plane, x, y, RowName, ColumnName, out List<Pear<Point3d>> nodes, out List<Pear<Rectangle3d>> cells, out List<Pear<Line>> horizontals, out List<Pear<Line>> verticals);

      // In Rows mode, points and cells that share the same V index are grafted into one branch.
      // Columns mode does the same with U. The lines below ignore this setting.
      switch (Structure)
      {
        case GridStructure.Flat:
          access.SetTwig(0, nodes.TwigFromPears());
          access.SetTwig(1, cells.TwigFromPears());
          break;

        case GridStructure.Rows:
          Tree<Point3d> nodeRows = nodes.GraftIntegersInMetaData(RowName).TreeFromTwigs();
          Tree<Rectangle3d> cellRows = cells.GraftIntegersInMetaData(RowName).TreeFromTwigs();
          access.SetTree(0, nodeRows.WithPathPrefix(access.Index));
          access.SetTree(1, cellRows.WithPathPrefix(access.Index));
          break;

        case GridStructure.Columns:
          Tree<Point3d> nodeCols = nodes.GraftIntegersInMetaData(ColumnName).TreeFromTwigs();
          Tree<Rectangle3d> cellCols = cells.GraftIntegersInMetaData(ColumnName).TreeFromTwigs();
          access.SetTree(0, nodeCols.WithPathPrefix(access.Index));
          access.SetTree(1, cellCols.WithPathPrefix(access.Index));
          break;
      }

      access.SetTwig(2, horizontals.TwigFromPears());
      access.SetTwig(3, verticals.TwigFromPears());
    }

    /// <summary>
    /// Creates the total X or Y line divisions in a square grid based on an interval.
    /// If the domain contains a "round" interval, the output will make sure the
    /// specified domain bounds are included. For example, the output of (0->5)
    /// would be (0, 1, 2, 3, 4, 5) but the output of (0.5->5) would be
    /// (0.5, 1, 2, 3, 4, 5).
    /// </summary>
    /// <param name="t0">Minimum of domain to divide.</param>
    /// <param name="t1">Maximum of domain to divide.</param>
    /// <returns>Perfectly integer domain division for input domain.</returns>
    internal static double[] DivideInteger(double t0, double t1)
    {
      // The range is normalised to ascending order here, and the swapped flag restores the
      // caller's direction at both returns further down.
      bool swapped = t0 > t1;
      if (swapped)
        Maths.Swap(ref t0, ref t1);

      double r0 = Math.Round(t0);
      double r1 = Math.Round(t1);
      // Bounds within 1e-10 of a whole number are snapped onto it. Without this, a value such as
      // 4.99999999999 would add a tiny extra step after 4.
      if (Math.Abs(t0 - r0) < 1e-10)
        t0 = r0;
      if (Math.Abs(t1 - r1) < 1e-10)
        t1 = r1;

      // This case is reached when both snapped bounds coincide, and the result is a single
      // position.
      if (t0.Equals(t1)) // Just one value
        return new double[] { t0 };

      // The count is the number of whole numbers inside [t0,t1]. For 0.1..4.2, first = 1 and count
      // = 4 - 1 + 1 = 4. A count of zero means no whole number falls between the bounds, so only
      // the two ends are returned.
      int first = (int)Math.Ceiling(t0);
      int count = (int)Math.Floor(t1) - first + 1;
      if (count == 0) // From 0.6 to 0.7 or -0.2 to -0.1
        return swapped ? new double[] { t1, t0 } : new double[] { t0, t1 };

      // From 0.1 to 4.2 -> 1 2 3 4 +2 extras
      double[] vals = new double[count];
      for (int i = 0; i < vals.Length; i++)
        vals[i] = first + i;

      // Fractional ends are added outside the whole numbers. For 0.1..4.2, appending 4.2 and
      // inserting 0.1 gives (0.1, 1, 2, 3, 4, 4.2).
      if (t1 > vals[count - 1] + 1e-10)
        vals = vals.Append(t1);
      if (t0 < vals[0] - 1e-10)
        vals = vals.Insert(0, t0);

      // Reversing keeps a descending input such as (5, 0) producing positions that run from 5 down
      // to 0.
      if (swapped)
      {
        Array.Reverse(vals);
      }

      return vals;
    }

    /// <summary>
    /// Position x[i] and y[j] are plane coordinates, so every item lies in the given plane. Nodes
    /// are added with the column index in the outer loop, so all the rows of column 0 come first.
    /// </summary>
    internal static void Create(Plane plane,
      double[] x, double[] y,
      string rowKey, string columnKey,
      out List<Pear<Point3d>> nodes,
      out List<Pear<Rectangle3d>> cells,
      out List<Pear<Line>> horizontals,
      out List<Pear<Line>> verticals)
    {
      nodes = new List<Pear<Point3d>>();
      cells = new List<Pear<Rectangle3d>>();

      for (int i = 0; i < x.Length; i++)
      {
        for (int j = 0; j < y.Length; j++)
        {
          Point3d pt = plane.PointAt(x[i], y[j]);
          MetaData meta = MetaData.Empty.Add(columnKey, i).Add(rowKey, j);
          nodes.Add(Pear<Point3d>.Create(pt, meta));
        }
      }

      // There are x.Length - 1 by y.Length - 1 cells. Cell (i,j) spans from node (i,j) to node
      // (i+1,j+1) and carries that lower node's indices.
      for (int i = 0; i < x.Length - 1; i++)
      {
        for (int j = 0; j < y.Length - 1; j++)
        {
          Interval ix = new Interval(x[i], x[i + 1]);
          Interval iy = new Interval(y[j], y[j + 1]);
          Rectangle3d rc = new Rectangle3d(plane, ix, iy);

          MetaData meta = MetaData.Empty.Add(columnKey, i).Add(rowKey, j);
          cells.Add(Pear<Rectangle3d>.Create(rc, meta));
        }
      }

      horizontals = new List<Pear<Line>>();
      // Each line runs from the first position to the last rather than from the minimum to the
      // maximum, so reversed input gives lines in the reversed direction. Each line carries only
      // the one index it is constant in.
      for (int j = 0; j < y.Length; j++)
      {
        Point3d pt1 = plane.PointAt(x[0], y[j]);
        Point3d pt2 = plane.PointAt(x.Last(), y[j]);
        MetaData meta = MetaData.Empty.Add(rowKey, j);
        horizontals.Add(Pear<Line>.Create(new Line(pt1, pt2), meta));
      }

      verticals = new List<Pear<Line>>();
      for (int i = 0; i < x.Length; i++)
      {
        Point3d pt1 = plane.PointAt(x[i], y[0]);
        Point3d pt2 = plane.PointAt(x[i], y.Last());
        MetaData meta = MetaData.Empty.Add(columnKey, i);
        verticals.Add(Pear<Line>.Create(new Line(pt1, pt2), meta));
      }
    }
  }
}
