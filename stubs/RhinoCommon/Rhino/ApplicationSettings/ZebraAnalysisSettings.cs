// Stand-in for the host SDK: Rhino.ApplicationSettings.ZebraAnalysisSettings, the host's zebra stripe
// settings, in memory. They start as thin black horizontal stripes without isocurves.
using System.Drawing;

namespace Rhino.ApplicationSettings
{
  public static class ZebraAnalysisSettings
  {
    public static bool VerticalStripes { get; set; }
    public static int StripeThickness { get; set; } = 1;
    public static Color StripeColor { get; set; } = Color.Black;
    public static bool ShowIsoCurves { get; set; }
  }
}
