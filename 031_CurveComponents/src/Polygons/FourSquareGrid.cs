/*
 * Divides a rectangle into a 2×2 grid of rectangles whose column widths and row heights follow
 * relative weights. Each pair of weights is passed to Normalise, and the first weight of each pair
 * then serves as the split parameter along the rectangle's x or y interval. Four rectangles are
 * built on the original plane from the resulting intervals, so the cells share edges and tile the
 * boundary exactly.
 */
using GrasshopperIO;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Types.Numeric;
using Grasshopper2.UI;
using Rhino.Geometry;

namespace CurveComponents.Polygons;

[IoId("00000000-7620-4432-8df1-f93906fadbc8")]
[Author("ObleDor")]
public sealed class FourSquareGrid : Component
{
  public FourSquareGrid()
    : base(new Nomen("Four Square Grid", "Create an architectural four-square-grid plan.", "Vector", "Spread", 2))
  { }

  public FourSquareGrid(IReader reader) : base(reader) { }

  protected override void AddInputs(InputAdder inputs)
  {
    inputs.AddRectangle("Boundary Rectangle", "Bn", "Boundary rectangle within which the 4-square grid will be laid out.").Set(new Rectangle3d(Plane.WorldXY, 12.0, 12.0));

    inputs.AddNumber("First Row", "R1", "Relative weighting of the first row.", new UiNumber(2, 1m, 0m, 10m));
    inputs.AddNumber("Second Row", "R2", "Relative weighting of the second row.", new UiNumber(2, 1m, 0m, 10m));
    inputs.AddNumber("First Column", "C1", "Relative weighting of the first column.", new UiNumber(2, 1m, 0m, 10m));
    inputs.AddNumber("Second Column", "C2", "Relative weighting of the second column.", new UiNumber(2, 1m, 0m, 10m));
  }

  protected override void AddOutputs(OutputAdder outputs)
  {
    outputs.AddRectangle("Cell 00", "S00", "The cell in the bottom left of the grid.");
    outputs.AddRectangle("Cell 01", "S01", "The cell in the bottom right of the grid.");
    outputs.AddRectangle("Cell 10", "S10", "The cell in the top left of the grid.");
    outputs.AddRectangle("Cell 11", "S11", "The cell in the top right of the grid.");
  }

  protected override void Process(IDataAccess access)
  {
    if (access.GetItem(0, out Rectangle3d rectangle) &&
        access.GetItem(1, out double r1) &&
        access.GetItem(2, out double r2) &&
        access.GetItem(3, out double c1) &&
        access.GetItem(4, out double c2))
    {
      // After these two calls, only r1 and c1 are read, each as a parameter where 0 is the start
      // of an interval and 1 is its end.
      Grasshopper2.Maths.Normalise(1.0, ref r1, ref r2);
      Grasshopper2.Maths.Normalise(1.0, ref c1, ref c2);

      // ParameterAt maps a normalised value onto the interval, so x0 and x2 are its ends. On the
      // default [0, 12] interval, a split parameter of 0.25 gives x1 = 3.
      var x0 = rectangle.X.ParameterAt(0.0);
      var x1 = rectangle.X.ParameterAt(c1);
      var x2 = rectangle.X.ParameterAt(1.0);
      var y0 = rectangle.Y.ParameterAt(0.0);
      var y1 = rectangle.Y.ParameterAt(r1);
      var y2 = rectangle.Y.ParameterAt(1.0);

      // Cell names use row then column: the lower part of the y interval is the bottom row, and
      // the lower part of x is the left column, measured in the plane's own axes.
      access.SetItem(0, new Rectangle3d(rectangle.Plane, new Interval(x0, x1), new Interval(y0, y1)));
      access.SetItem(1, new Rectangle3d(rectangle.Plane, new Interval(x1, x2), new Interval(y0, y1)));
      access.SetItem(2, new Rectangle3d(rectangle.Plane, new Interval(x0, x1), new Interval(y1, y2)));
      access.SetItem(3, new Rectangle3d(rectangle.Plane, new Interval(x1, x2), new Interval(y1, y2)));
    }
  }
}
