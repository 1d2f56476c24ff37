using System;
using Eto.Drawing;
using Grasshopper.UI.Grid;

namespace Grasshopper.UI.Graphing
{
  /// <summary>
  /// Represents a grid inside a canvas frame.
  /// </summary>
  public sealed class GridFrame
  {
    /// <summary>
    /// Initialises a new <see cref="GridFrame"/> instance using the specified frame and grid.
    /// </summary>
    /// <param name="frame">The frame.</param>
    /// <param name="grid">The grid to use inside the frame.</param>
    public GridFrame(RectangleF frame, OrthoGrid grid)
    {
      Frame = frame;
      Grid = grid ?? throw new ArgumentNullException(nameof(grid));

      // Defaults to the unit square in both axes until the domains are set.
      MinimumX = 0;
      MaximumX = 1;
      MinimumY = 0;
      MaximumY = 1;
    }

		/// <summary>
		/// Gets the frame for the grid.
		/// </summary>
		public RectangleF Frame { get; }
    
    /// <summary>
    /// Gets the grid marks.
    /// </summary>
    public OrthoGrid Grid { get; }
    
    /// <summary>
    /// Gets or sets the minimum value for the X axis.
    /// </summary>
    public double MinimumX { get; set; }

    /// <summary>
    /// Gets or sets the maximum value for the X axis.
    /// </summary>
    public double MaximumX { get; set; }

    /// <summary>
    /// Gets or sets the minimum value for the Y axis.
    /// </summary>
    public double MinimumY { get; set; }

    /// <summary>
    /// Gets or sets the maximum value for the Y axis.
    /// </summary>
    public double MaximumY { get; set; }

    /// <summary>
    /// Maps a coordinate from graph space into pixel space.
    /// </summary>
    /// <param name="x">X value.</param>
    /// <param name="y">Y value.</param>
    /// <returns>The screen space equivalent, or mapping.</returns>
    public PointF ToFrame(double x, double y)
    {
      // Normalises to 0..1 within the domain; the y axis is flipped because screen y grows
      // downward. For an x domain of 0 to 4, x = 1 maps to 0.25 of the frame width.
      x = (x - MinimumX) / (MaximumX - MinimumX);
      y = (y - MinimumY) / (MaximumY - MinimumY);
      return Frame.PointAt((float)x, 1 - (float)y);
    }

    /// <summary>
    /// Draws the grid in a context.
    /// </summary>
    /// <param name="context">The context to draw in.</param>
    public void DrawGrid(Context context)
    {
      DrawGrid(context, GridElements.All);
    }

    /// <summary>
    /// Draws the grid in a context.
    /// </summary>
    /// <param name="context">The context to draw in.</param>
    /// <param name="elements">The grid elements to draw.</param>
    public void DrawGrid(Context context, GridElements elements)
    {
      // Throws when either domain is empty or reversed, which also prevents division by zero in
      // ToFrame.
      ValidateDomains();

      // Calculate custom frame based on settings.
      var minimum = ToFrame(0, 0);
      var maximum = ToFrame(1, 1);
      var size = minimum.SizeTo(maximum);
      size.Width = Math.Abs(size.Width);
      size.Height = Math.Abs(size.Height);

      Grid.Setup(Frame, minimum, size);
      Grid.Draw(context, elements);
    }

    private void ValidateDomains()
    {
      if (MinimumX >= MaximumX)
        throw new IndexOutOfRangeException(
          "The grid x-domain must be strictly increasing.");
      if (MinimumY >= MaximumY)
        throw new IndexOutOfRangeException(
          "The grid y-domain must be strictly increasing.");
    }
  }
}
