/*
 * Tiles a base rectangle across a block of whole-cell offsets in the rectangle's own plane. Each
 * copy is tagged with integer x and y lattice indices. It also emits one point per lattice node,
 * so shared corners are not repeated. The result is two flat twigs: the corner points and the
 * cells.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino.Geometry;
using System.Collections.Generic;

namespace VectorComponents.Distribution
{
  /// <summary>
  /// Distribution component that generates a grid by repeating a rectangular base cell.
  /// </summary>
  [IoId("00000000-b27e-41e3-aade-be1214713c7b")]
  [Author("MarcoV")]
  public sealed class RectanglePattern : Component
  {
    /// <summary>
    /// Create a new instance of this component.
    /// </summary>
    public RectanglePattern() : base(new Nomen("Rectangle Pattern", "Generate a two-dimensional grid by repeating a rectangular cell.", "Vector", "Spread", 5, Rank.Obscure))
    {
    }

    /// <inheritdoc/>
    public RectanglePattern(IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddRectangle("Base", "Bs", "Rectangular base cell.").Set(new Rectangle3d(Plane.WorldXY, 1.0, 1.0));
      inputs.AddInteger("Negative X", "X-", "Number of repeats in the negative X direction.", new UiInteger(0, 0, 100));
      inputs.AddInteger("Positive X", "X+", "Number of repeats in the positive X direction.", new UiInteger(2, 0, 100));
      inputs.AddInteger("Negative Y", "Y-", "Number of repeats in the negative Y direction.", new UiInteger(0, 0, 100));
      inputs.AddInteger("Positive Y", "Y+", "Number of repeats in the positive Y direction.", new UiInteger(4, 0, 100));
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
      ((DocumentObject)outputs.AddPoint("Points", "Pt", "Points on the grid.", Access.Twig)).Display = ObjectDisplay.Visible;
      outputs.AddRectangle("Cells", "Cl", "Repeating grid cells.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Rectangle3d cell);
      access.GetItem(1, out int xNeg);
      access.GetItem(2, out int xPos);
      access.GetItem(3, out int yNeg);
      access.GetItem(4, out int yPos);

      // The step equals the base cell's size along its own plane axes, so neighbouring copies
      // touch edge to edge. If the base interval is reversed, the length is negative and the
      // copies step the other way.
      double dx = cell.X.Length;
      double dy = cell.Y.Length;

      List<Pear<Rectangle3d>> cells = new List<Pear<Rectangle3d>>();
      List<Pear<Point3d>> corners = new List<Pear<Point3d>>();
      // The index ranges are inclusive on both ends. The defaults (0, 2, 0, 4) give i in -0..2 and
      // j in -0..4, so 3 × 5 = 15 cells and (3+1) × (5+1) = 24 points.
      for (int i = -xNeg; i <= xPos; i++)
      {
        for (int j = -yNeg; j <= yPos; j++)
        {
          MetaData meta = MetaData.Empty.Add("x", i).Add("y", j);
          Rectangle3d rc = cell;
          // The shift is added to the plane-relative intervals, so the copies stay in the base
          // plane. For example, a 0..1 base at i = 2 becomes 2..3.
          rc.X = new Interval(rc.X.T0 + (i * dx), rc.X.T1 + (i * dx));
          rc.Y = new Interval(rc.Y.T0 + (j * dy), rc.Y.T1 + (j * dy));

          cells.Add(Pear<Rectangle3d>.Create(rc, meta));

          // Each cell contributes only corner 0 at lattice node (i,j). The last column adds corner
          // 1 at (i+1,j), the last row adds corner 3 at (i,j+1), and the top-right cell adds
          // corner 2 at (i+1,j+1). Because of this, every lattice node is emitted exactly once.
          corners.Add(Pear<Point3d>.Create(rc.Corner(0), meta));
          if (i == xPos)
            corners.Add(Pear<Point3d>.Create(rc.Corner(1), MetaData.Empty.Add("x", i + 1).Add("y", j)));
          if (j == yPos)
            corners.Add(Pear<Point3d>.Create(rc.Corner(3), MetaData.Empty.Add("x", i).Add("y", j + 1)));
          if (i == xPos && j == yPos)
            corners.Add(Pear<Point3d>.Create(rc.Corner(2), MetaData.Empty.Add("x", i + 1).Add("y", j + 1)));
        }
      }

      access.SetTwig(0, corners.TwigFromPears());
      access.SetTwig(1, cells.TwigFromPears());
    }
  }
}
