/*
 * Resolves theme icons embedded as manifest resources in this assembly. TryGetIcon asks
 * TryGetResourceId for a resource name that exists, then passes that name to TryGetResource to
 * build the icon. Names are checked against a set of resource names read once per type, so probing
 * opens no streams. When the exact name is missing, the search relaxes the requested style and
 * reports which relaxations it made.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Eto.Drawing;

using Rhino.Runtime.Code;
using Rhino.UI;

using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.Themes
{
  /// <summary>
  /// A source of PriviZa theme icons that come from an assembly's icon resources.
  /// </summary>
  /// <remarks>
  /// Expected icon resource naming convention, see <see cref="PriviZaTheme.GetKey(string, IconStyle, IconSize, bool)"/>
  /// </remarks>
  public class PriviZaAssemblyThemeSource
      : ThemeSource
  {
    private static readonly Assembly s_assembly = typeof(PriviZaAssemblyThemeSource).Assembly;
    /// <summary>
    /// Manifest resources cannot change at run time, so this set is never refreshed and this source
    /// never raises Changed.
    /// </summary>
    private static readonly HashSet<string> s_resources = new HashSet<string>(s_assembly.GetManifestResourceNames());

    public PriviZaAssemblyThemeSource(string resBase, string zenResBase) : base(resBase, zenResBase)
    {
    }

    public override bool TryGetIcon(string iconId, Size renderSize, IconStyle iconStyle, IconSize iconSize, bool isDark, bool isZen, out Icon icon, out bool hoverify, out bool disablify)
    {
      icon = null;
      if (TryGetResourceId(iconId, iconStyle, iconSize, isDark, isZen, out var resId, out hoverify, out disablify) &&
        TryGetResource(resId, renderSize, isDark, out icon))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Probes in this order: the requested key under the zen or normal segment, then the normal
    /// segment as the zen fallback; then the same without Hover; then without Hover and Off. For
    /// example, Hover|Off in zen mode can try six names. hoverify and disablify tell the caller to
    /// add an effect the found icon lacks. Both can end true, even when false is returned.
    /// </summary>
    protected bool TryGetResourceId(string iconId, IconStyle iconStyle, IconSize iconSize, bool isDark, bool isZen, out string correctedkey, out bool hoverify, out bool disablify)
    {
      hoverify = false;
      disablify = false;
      correctedkey = null;

      // Resource names start with the assembly name, so key k under Path "a" in assembly "X" is
      // looked up as "X.a.k".
      string superBase = s_assembly.GetName().Name + ".";
      string formBase = (isZen ? ZenPath : Path) + ".";
      string baseBase = Path + ".";

      var key = PriviZaTheme.GetKey(iconId, iconStyle, iconSize, isDark);
      var trueKey = superBase + formBase + key;
      if (s_resources.Contains(trueKey))
      {
        correctedkey = trueKey;
        return true;
      }

      if (isZen)
      {
        var fallbackKey = superBase + baseBase + key;
        if (s_resources.Contains(fallbackKey))
        {
          correctedkey = fallbackKey;
          return true;
        }
      }

      hoverify = iconStyle.HasFlag(IconStyle.Hover);
      if (hoverify)
      {
        // Hover stays cleared for the Off step below, so that step looks for a key with neither
        // flag.
        iconStyle &= ~IconStyle.Hover;
        key = PriviZaTheme.GetKey(iconId, iconStyle, iconSize, isDark);
        trueKey = superBase + formBase + key;

        if (s_resources.Contains(trueKey))
        {
          correctedkey = trueKey;
          return true;
        }

        if (isZen)
        {
          var fallbackKey = superBase + baseBase + key;
          if (s_resources.Contains(fallbackKey))
          {
            correctedkey = fallbackKey;
            return true;
          }
        }
      }

      disablify = iconStyle.HasFlag(IconStyle.Off);
      if (disablify)
      {
        iconStyle &= ~IconStyle.Off;
        key = PriviZaTheme.GetKey(iconId, iconStyle, iconSize, isDark);
        trueKey = superBase + formBase + key;

        if (s_resources.Contains(trueKey))
        {
          correctedkey = trueKey;
          return true;
        }

        if (isZen)
        {
          var fallbackKey = superBase + baseBase + key;
          if (s_resources.Contains(fallbackKey))
          {
            correctedkey = fallbackKey;
            return true;
          }
        }
      }

      return false;
    }

    protected static bool TryGetResource(string resId, Size renderSize, bool isDark, out Icon icon)
    {
      icon = null;
      try
      {
        // Exceptions from creating the icon are logged and become false, so one bad resource only
        // loses that icon.
        icon = ImageResources.CreateEtoIcon(resId, s_assembly, renderSize.Width, renderSize.Height, isDark);
        return icon != null;
      }
      catch (System.Exception ex)
      {
        RhinoCode.Logger.Error($"Error reading svg resource stream | {ex}");
      }

      return false;
    }
  }
}
