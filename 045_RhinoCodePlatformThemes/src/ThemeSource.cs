/*
 * Defines the base contract for icon providers: each source keeps the resource or folder segment
 * for its normal and zen icon sets and resolves icons through TryGetIcon. Subclasses call
 * OnSourceChanged to raise Changed when their icons may have changed.
 */
using Eto.Drawing;

using RhinoCodeEditor.UI;

namespace RhinoCodePlatform.Themes
{
  public delegate void ThemeSourceChanged();

  /// <summary>
  /// Source abstraction for theme icon providers.
  /// </summary>
  public abstract class ThemeSource
  {
    public event ThemeSourceChanged Changed;

    public string Path { get; }

    public string ZenPath { get; }

    public ThemeSource(string path, string zenPath)
    {
      Path = path;
      ZenPath = zenPath;
    }

    public abstract bool TryGetIcon(string iconId, Size renderSize, IconStyle iconStyle, IconSize iconSize, bool isDark, bool isZen, out Icon icon, out bool hoverify, out bool disablify);

    protected void OnSourceChanged()
    {
      Changed?.Invoke();
    }
  }
}
