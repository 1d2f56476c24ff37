/*
 * Holds the immutable settings of a toolbar's look: whether category indicators are drawn, two
 * corner radii, three elevations and a padding. The constructor clamps the radii, and each With
 * method returns the same instance when the value is unchanged or a fresh one built through that
 * constructor otherwise, so the clamping also applies to derived styles. BarElement reads
 * SmallRadius for a side that touches an element of the same chapter and LargeRadius for an outer
 * side.
 */
using System;
using Eto.Drawing;
namespace Grasshopper.UI.Toolbar
{
  public sealed class BarStyle
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="BarStyle"/> class.
    /// </summary>
    public BarStyle(bool drawCategories, int smallRadius, int largeRadius, int raised, int active, int pressed, Padding padding)
    {
      DrawCategories   = drawCategories;
      // Negative radii become 0, and LargeRadius is then raised to at least SmallRadius, so for
      // example small 5 and large 2 yield 5 and 5.
      SmallRadius      = Math.Max(0, smallRadius);
      LargeRadius      = Math.Max(SmallRadius, largeRadius);
      // Elevations are stored without clamping and may be negative, as the default raised value of
      // -1 shows.
      RaisedElevation  = raised;
      ActiveElevation  = active;
      PressedElevation = pressed;
      Padding          = padding;
    }

    /// <summary>
    /// Gets a value indicating a default bar style.
    /// </summary>
    public static BarStyle Default => new BarStyle(true, 0, 2, -1, +1, 2, new Padding(1, 2, 1, 2));

    public bool DrawCategories { get; }
    public int SmallRadius { get; }
    public int LargeRadius { get; }
    public int RaisedElevation { get; }
    public int ActiveElevation { get; }
    public int PressedElevation { get; }
    public Padding Padding { get; }

    /// <summary>
    /// Gets a copy of this <see cref="BarStyle"/> but with category indicators turned off.
    /// </summary>
    public BarStyle WithoutCategories()
    {
      if (!DrawCategories)
        return this;
      return new BarStyle(false, SmallRadius, LargeRadius, RaisedElevation, ActiveElevation, PressedElevation, Padding);
    }

    /// <summary>
    /// Gets a copy of this <see cref="BarStyle"/> but with category indicators turned on.
    /// </summary>
    public BarStyle WithCategories()
    {
      if (DrawCategories)
        return this;
      return new BarStyle(true, SmallRadius, LargeRadius, RaisedElevation, ActiveElevation, PressedElevation, Padding);
    }

    public BarStyle WithSmallRadius(int radius)
    {
      if (SmallRadius == radius)
        return this;
      // The check compares the raw argument, but the new style is clamped: from small 0 and large
      // 2, WithSmallRadius(4) yields 4 and 4, and WithSmallRadius(-1) yields a copy with small
      // radius 0.
      return new BarStyle(DrawCategories, radius, LargeRadius, RaisedElevation, ActiveElevation, PressedElevation, Padding);
    }
    public BarStyle WithLargeRadius(int radius)
    {
      if (LargeRadius == radius)
        return this;
      return new BarStyle(DrawCategories, SmallRadius, radius, RaisedElevation, ActiveElevation, PressedElevation, Padding);
    }
    public BarStyle WithRaisedElevation(int elevation)
    {
      if (RaisedElevation == elevation)
        return this;
      return new BarStyle(DrawCategories, SmallRadius, LargeRadius, elevation, ActiveElevation, PressedElevation, Padding);
    }
    public BarStyle WithActiveElevation(int elevation)
    {
      if (ActiveElevation == elevation)
        return this;
      return new BarStyle(DrawCategories, SmallRadius, LargeRadius, RaisedElevation, elevation, PressedElevation, Padding);
    }
    public BarStyle WithPressedElevation(int elevation)
    {
      if (PressedElevation == elevation)
        return this;
      return new BarStyle(DrawCategories, SmallRadius, LargeRadius, RaisedElevation, ActiveElevation, elevation, Padding);
    }
    public BarStyle WithPadding(Padding padding)
    {
      if (Padding == padding)
        return this;
      return new BarStyle(DrawCategories, SmallRadius, LargeRadius, RaisedElevation, ActiveElevation, PressedElevation, padding);
    }
  }
}
