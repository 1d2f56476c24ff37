/*
 * Blends each icon colour partway toward grey by a stored factor, measuring brightness with a
 * gamma-adjusted YCbCr luminance. The factor round-trips through Store and the reader constructor.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using GrasshopperIO;

namespace Grasshopper2.UI.Icon
{
  [IoId("00000000-8ab0-4255-aebf-4079b1428d3d")]
  internal sealed class DesaturateFilter : IIconFilter
  {
    public Nomen Nomen { get; } = new Nomen("Desaturate Filter", "Desaturate icon colours.");

    private readonly float Factor;

    public DesaturateFilter()
    {
      Factor = 0.7f;
    }

    #region I/O

    public DesaturateFilter(IReader reader)
    {
      // Reads the same key that Store writes, so the two must stay in step.
      Factor = reader.Number32("Factor");
    }

    public void Store(IWriter writer)
    {
      writer.Number32("Factor", Factor);
    }

    #endregion

    public Color Process(Color colour)
    {
      return colour.Desaturate(Factor, LuminanceMetric.YCbCrGammaAdjusted);
    }
  }
}
