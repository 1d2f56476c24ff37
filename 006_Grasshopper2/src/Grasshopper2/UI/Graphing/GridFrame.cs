/*
 * Maps values from adjustable x and y domains into a fixed rectangle and uses that mapping to lay
 * out and draw an OrthoGrid. Both domains default to 0 to 1 and must be strictly increasing when
 * DrawGrid runs. DrawGrid finds where the unit square lands in the frame and hands that origin and
 * cell size to the grid.
 */
using Eto.Drawing;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Grid;
using System;
using System.Linq;

namespace Grasshopper2.UI.Graphing
{
  /// <summary>
  /// The grid portion of a function.
  /// </summary>
  public sealed class GridFrame
  {
    #region Constructor

    /// <summary>
    /// Constructs a new (empty) grid frame.
    /// </summary>
    public GridFrame(RectangleF frame, OrthoGrid grid)
    {
      Frame = frame;
      Grid = grid ?? throw new ArgumentNullException(nameof(grid));

      MinimumX = 0d;
      MaximumX = 1d;
      MinimumY = 0d;
      MaximumY = 1d;
    }
    #endregion

    #region Properties

    public RectangleF Frame { get; }

    public OrthoGrid Grid { get; }

    public double MinimumX { get; set; }
    public double MaximumX { get; set; }
    public double MinimumY { get; set; }
    public double MaximumY { get; set; }
    #endregion

    #region Methods
    public PointF ToFrame(double x, double y)
    {
      // Normalises each value into 0 to 1 within its domain, then flips y so larger values sit
      // higher. Example: with a y domain of 0 to 10, y = 2.5 gives 0.25, which becomes a vertical
      // frame fraction of 0.75.
      x = (x - MinimumX) / (MaximumX - MinimumX);
      y = (y - MinimumY) / (MaximumY - MinimumY);
      PointF p = Frame.PointAt((float) x, 1 - (float) y);
      return p;
    }

    public void DrawGrid(Context context)
    {
      DrawGrid(context, GridElements.All);
    }

    public void DrawGrid(Context context, GridElements elements)
    {
      ValidateDomains();

      PointF lowerCorner = ToFrame(0, 0);
      PointF upperCorner = ToFrame(1, 1);
      SizeF cellSize = lowerCorner.SizeTo(upperCorner);
      cellSize.Width = Math.Abs(cellSize.Width);
      cellSize.Height = Math.Abs(cellSize.Height);

      Grid.Setup(Frame, lowerCorner, cellSize);
      Grid.Draw(context, elements);
    }

    private void ValidateDomains()
    {
      if (MinimumX >= MaximumX)
        throw new IndexOutOfRangeException("The grid x-domain must be strictly increasing.");

      if (MinimumY >= MaximumY)
        throw new IndexOutOfRangeException("The grid y-domain must be strictly increasing.");
    }
    #endregion
  }
}
