/*
 * Builds a grid of points, rectangular cells and full-length X and Y lines on a plane, where the
 * cell width and height can differ. Each X and Y Count interval is split into whole-number steps
 * by SquareGrid.DivideInteger and then scaled by its own cell size. SquareGrid.Create turns the
 * two position arrays into metadata-tagged geometry. The Structure menu setting from the base
 * class decides whether points and cells come out as one flat twig or as a tree grouped by row or
 * column.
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
  /// Distribution component that generates a grid based on Rectangle Cells and variable X/Y size
  /// </summary>
  [IoId("00000000-6c37-45ac-9068-c7a38be9f9ca")]
  [Author("MarcoV")]
  public sealed class RectangleGrid : ModularGridComponent
  {
    /// <summary>
    /// Create a new instance of this component.
    /// </summary>
    public RectangleGrid() : base(new Nomen("Rectangle Grid", "Generate a two-dimensional grid consisting of equally spaced perpendicular lines.", "Vector", "Spread", 0, Rank.Normal))
    {
    }

    /// <inheritdoc/>
    public RectangleGrid(IReader reader) : base(reader) { }

    protected override void AddInputs(ModularInputAdder inputs)
    {
      inputs.RegularAdder.AddPlane("Plane", "Pl", "Grid origin and orientation plane.").Set(Plane.WorldXY);
      // The count intervals are measured in cells, not in model units. With these defaults X runs
      // over cells -2 to 2 and Y over 0 to 8, and the values are only multiplied by X Size and Y
      // Size later in Process.
      inputs.RegularAdder.AddInterval("X Count", "Nx", "Number of cells in the grid X direction.").Set(new Interval(-2.0, 2.0));
      inputs.RegularAdder.AddInterval("Y Count", "Ny", "Number of cells in the grid Y direction.").Set(new Interval(0.0, 8.0));
      inputs.RegularAdder.AddNumber("X Size", "Sx", "Width of rectangular cells.").Set(1.0);
      inputs.RegularAdder.AddNumber("Y Size", "Sy", "Height of rectangular cells.").Set(0.5);
    }

    protected override void AddOutputs(ModularOutputAdder outputs)
    {
      ((DocumentObject)outputs.RegularAdder.AddPoint("Points", "Pt", "Points on the grid. Point structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig)).Display = ObjectDisplay.Visible;
      outputs.RegularAdder.AddRectangle("Cells", "Cl", "Grid cell outlines. Cell structuring (flat, rows, or columns) can be modified from the component menu.", Access.Twig);
      outputs.AddHiddenLine("X Lines", "Lx", "Lines in the grid X direction.", "Grid Elements", OpenColor.Teal6, Access.Twig);
      outputs.AddHiddenLine("Y Lines", "Ly", "Lines in the grid Y direction.", "Grid Elements", OpenColor.Yellow7, Access.Twig);
    }

    /// <summary>
    /// Only Points (0) and Cells (1) follow the flat, rows or columns setting. The two line outputs
    /// are always written as flat twigs.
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
      access.GetItem(0, out Plane plane);
      access.GetItem(1, out Interval itX);
      access.GetItem(2, out Interval itY);
      access.GetItem(3, out double sizeX);
      access.GetItem(4, out double sizeY);

      // Interval.Length is negative when T0 is greater than T1, so the absolute value makes
      // reversed intervals valid. Only near-empty spans are rejected, and they are rejected before
      // any geometry is built.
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

      // Traced with the defaults, X (-2,2) gives -2..2 times 1.0, which is five positions. Y (0,8)
      // gives 0..8 times 0.5, which is nine positions from 0 to 4. Together they produce 45 nodes
      // and 4 × 8 = 32 cells.
      double[] x = SquareGrid.DivideInteger(itX.T0, itX.T1);
      double[] y = SquareGrid.DivideInteger(itY.T0, itY.T1);
      for (int i = 0; i < x.Length; i++)
        x[i] *= sizeX;
      for (int i = 0; i < y.Length; i++)
        y[i] *= sizeY;

      // The row key is passed before the column key, matching SquareGrid's own call. Create tags
      // each item with the column index i and the row index j under those keys, and the grafting
      // below relies on those keys.
      SquareGrid.Create(plane, x, y, SquareGrid.RowName, SquareGrid.ColumnName, out List<Pear<Point3d>> nodes, out List<Pear<Rectangle3d>> cells, out List<Pear<Line>> horizontals, out List<Pear<Line>> verticals);

      switch (Structure)
      {
        case GridStructure.Flat:
          access.SetTwig(0, nodes.TwigFromPears());
          access.SetTwig(1, cells.TwigFromPears());
          break;

        // Items are grafted by their row integer, and the paths are prefixed with the current
        // iteration index. This keeps the branches from separate solutions of the component apart
        // in the output tree.
        case GridStructure.Rows:
          Tree<Point3d> nodeRows = nodes.GraftIntegersInMetaData(SquareGrid.RowName).TreeFromTwigs();
          Tree<Rectangle3d> cellRows = cells.GraftIntegersInMetaData(SquareGrid.RowName).TreeFromTwigs();
          access.SetTree(0, nodeRows.WithPathPrefix(access.Index));
          access.SetTree(1, cellRows.WithPathPrefix(access.Index));
          break;

        case GridStructure.Columns:
          Tree<Point3d> nodeCols = nodes.GraftIntegersInMetaData(SquareGrid.ColumnName).TreeFromTwigs();
          Tree<Rectangle3d> cellCols = cells.GraftIntegersInMetaData(SquareGrid.ColumnName).TreeFromTwigs();
          access.SetTree(0, nodeCols.WithPathPrefix(access.Index));
          access.SetTree(1, cellCols.WithPathPrefix(access.Index));
          break;
      }

      access.SetTwig(2, horizontals.TwigFromPears());
      access.SetTwig(3, verticals.TwigFromPears());
    }
  }
}
