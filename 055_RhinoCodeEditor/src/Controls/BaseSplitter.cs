/*
 * Splitter base that paints itself with the active theme's border colour on UpdateTheme.
 */
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls
{
  public abstract class BaseSplitter : Splitter, IThemeable
  {
    public virtual void UpdateTheme()
    {
      base.BackgroundColor = ThemeRegistry.ActiveTheme.BorderColor;
    }
  }
}
