/*
 * Small image view that shows a tooltip and takes its icon from the active theme. If the theme has
 * no such icon, the current image stays.
 */
namespace RhinoCodeEditor.Controls
{
    internal sealed class TipDot : Eto.Forms.ImageView, Themes.IThemeable
    {
        public TipDot(string tip)
        {
            this.ToolTip = tip;
        }

        public void UpdateTheme()
        {
            if (Themes.ThemeRegistry.ActiveTheme.TryGetIcon("editor.tipDot", out var icon,
                Themes.IconStyle.Default, Themes.IconSize.Compact))
                this.Image = icon;
        }
    }
}
