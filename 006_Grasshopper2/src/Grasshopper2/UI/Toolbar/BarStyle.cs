/*
 * Holds an immutable bar style: a categories flag, a corner radius passed through Clip(0, 16), and
 * padding. Each With method returns the same instance when the value already matches and builds a
 * new style otherwise.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.UI.Toolbar
{
  public sealed class BarStyle
  {
    public BarStyle(bool categories, int radius, Padding padding)
    {
      Categories = categories;
      Radius = radius.Clip(0, 16);
      Padding = padding;
    }

    public static BarStyle Default => new(true, 2, new Padding(1, 2, 1, 2));

    public static BarStyle DefaultWithoutCategories => new(false, 2, new Padding(1, 2, 1, 2));

    public bool Categories { get; }

    public int Radius { get; }

    public Padding Padding { get; }

    public BarStyle WithoutCategories()
    {
      if (!Categories) return this;
      return new BarStyle(false, Radius, Padding);
    }

    public BarStyle WithCategories()
    {
      if (Categories) return this;
      return new BarStyle(true, Radius, Padding);
    }

    public BarStyle WithRadius(int radius)
    {
      // The unclipped argument is compared, so WithRadius(20) on a radius-16 style builds a new
      // but equal style.
      if (Radius == radius) return this;
      return new BarStyle(Categories, radius, Padding);
    }

    public BarStyle WithPadding(Padding padding)
    {
      if (Padding == padding) return this;
      return new BarStyle(Categories, Radius, padding);
    }
  }
}
