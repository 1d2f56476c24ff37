/*
 * Grows or shrinks a rectangle by moving each of its four edges outward by its own offset, then
 * reports the changes in perimeter and area. Positive offsets push edges away from the interior
 * and negative ones pull them in. An offset that drives an edge past its opposite edge yields no
 * output at all.
 */
using GrasshopperIO;

using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Parameters;

using Rhino.Geometry;


namespace CurveComponents.Polygons
{
  /// <summary>
  /// Rectangle offset from another component.
  /// </summary>
  [IoId("00000000-6400-428b-a7b4-4da9ba8f1340")]
  [Author("ObleDor")]
  public sealed class RectangleFromOffsets : Component
  {
    /// <summary/>
    public RectangleFromOffsets() : base(new Nomen("Rectangle From Offsets", "Create a rectangle by offsetting the edges of another rectangle.", "Curve", "Polygon", 0, Rank.Normal))
    {
    }
    #region component boilerplate
    /// <summary/>
    public RectangleFromOffsets(IReader reader) : base(reader)
    {
    }
    /// <summary/>
    protected override void AddInputs(InputAdder inputs)
    {
      inputs.AddRectangle("Rectangle", "Rc", "Base rectangle to offset.").Set(new Rectangle3d(Plane.WorldXY, 5, 10));
      inputs.AddNumber("X Minimum", "X-", "Offset for the lower X edge.").Set(0);
      inputs.AddNumber("X Maximum", "X+", "Optional offset for the upper X edge. If omitted, the x-min value is used.", Access.Item, Requirement.MayBeMissing);
      inputs.AddNumber("Y Minimum", "Y-", "Optional offset for the lower Y edge. If omitted, the x-min value is used.", Access.Item, Requirement.MayBeMissing);
      inputs.AddNumber("Y Maximum", "Y+", "Optional offset for the upper Y edge. If omitted, the y-min value is used.", Access.Item, Requirement.MayBeMissing);
    }
    /// <summary/>
    protected override void AddOutputs(OutputAdder outputs)
    {
      outputs.AddRectangle("Rectangle", "Rc", "Rectangle with offset edges.");
      outputs.AddNumber("Perimeter Difference", "Dp", "Difference in perimeter due to offsets.");
      outputs.AddNumber("Area Difference", "Da", "Difference in area due to offsets.");
    }
    #endregion

    /// <summary>
    /// Contains the actual behavior of the component.
    /// </summary>
    /// <param name="access">Access to process data.</param>
    protected override void Process(IDataAccess access)
    {
      access.GetItem(0, out Rectangle3d baseRect);
      baseRect.MakeIncreasing();
      access.GetItem(1, out double xMin);
      // Missing offsets chain from the previous value: X+ falls back to X-, Y- falls back to the
      // resolved X+, and Y+ falls back to the resolved Y-. Giving only X- = 1 therefore offsets
      // all four edges by 1.
      if (!access.GetItem(2, out double xMax))
        xMax = xMin;
      if (!access.GetItem(3, out double yMin))
        yMin = xMax;
      if (!access.GetItem(4, out double yMax))
        yMax = yMin;

      var offsetRect = new Rectangle3d(baseRect.Plane,
        new Interval(baseRect.X.Min - xMin, baseRect.X.Max + xMax),
        new Interval(baseRect.Y.Min - yMin, baseRect.Y.Max + yMax));

      // Offsets negative enough to cross the opposite edge make an interval decreasing. For the
      // default 5 by 10 base, X- = X+ = -3 gives X from 3 to 2, so all three outputs stay unset.
      if (offsetRect.X.IsDecreasing || offsetRect.Y.IsDecreasing)
        return; // Reject flipped rectangles

      offsetRect.MakeIncreasing();

      access.SetItem(0, offsetRect);
      // Example: offsetting the default 5 by 10 base by 1 on every side gives 7 by 12. The
      // perimeter grows by 38 - 30 = 8 and the area by 84 - 50 = 34.
      access.SetItem(1, offsetRect.Circumference-baseRect.Circumference);
      access.SetItem(2, offsetRect.Area - baseRect.Area);
    }
  }
}
