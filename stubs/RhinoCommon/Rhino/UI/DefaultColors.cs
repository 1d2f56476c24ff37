// Stand-in for the host SDK: Rhino.UI.DefaultColors, the default colours of the host's theme by name, for
// its light and dark forms. The stand-in knows the names its callers ask for; any other has no colour.
using System.Collections.Generic;
using Eto.Drawing;

namespace Rhino.UI
{
  public static class DefaultColors
  {
    static readonly Dictionary<string, (Color Light, Color Dark)> g_colors = new Dictionary<string, (Color Light, Color Dark)>
    {
      ["Content.Button.EnabledHover.Border"] = (Color.FromRgb(0x3d7eff), Color.FromRgb(0x5a92ff)),
    };

    public static Color GetDefaultColor(string name, bool dark) =>
      g_colors.TryGetValue(name, out var colors) ? (dark ? colors.Dark : colors.Light) : Colors.Transparent;
  }
}
