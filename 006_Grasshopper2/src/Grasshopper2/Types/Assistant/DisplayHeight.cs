using Color = Eto.Drawing.Color;
using Font = Eto.Drawing.Font;
using Grasshopper2.Eto.Drawing;

using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Assistant
{
  /// <summary>
  /// A height in the Grasshopper value display "layout". Canvas components are drawn using fixed heights,
  /// and the width depends on the span of the text.
  /// </summary>
  public readonly struct DisplayHeight
  {
    static public DisplayHeight Custom(int height) => new DisplayHeight(height);

    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayHeight"/> struct.
    /// </summary>
    DisplayHeight(int stack) => Units = stack.Clip(1, 1000);

    /// <summary>
    /// Gets the number of units for this height, clipped to the range 1 to 1000.
    /// </summary>
    public int Units { get; }


    #region Standard heights
    /// <summary>
    /// Standard heights in units: Compact 1, Lean 2, Medium 4, Thick 6, Wide 8.
    /// </summary>
    public static DisplayHeight Compact { get; } = new DisplayHeight(1);
    public static DisplayHeight Lean { get; } = new DisplayHeight(2);
    public static DisplayHeight Medium { get; } = new DisplayHeight(4);
    public static DisplayHeight Thick { get; } = new DisplayHeight(6);
    public static DisplayHeight Wide { get; } = new DisplayHeight(8);
    #endregion
  }
}
