/*
 * Loads an Eto icon from an assembly resource at a given size and theme, in try-pattern form.
 */
using System.Reflection;
using Eto.Drawing;
using Rhino.UI;

namespace RhinoCodePlatform.Themes;

internal static class SVGIcons
{
    public static bool TryGetIconFromResource(string resourceId, int width, int height, Assembly assembly, bool isDarkMode, out Icon? icon)
    {
        icon = ImageResources.CreateEtoIcon(resourceId, assembly, width, height, isDarkMode);
        // Success means only that a non-null icon came back.
        return icon is not null;
    }
}
