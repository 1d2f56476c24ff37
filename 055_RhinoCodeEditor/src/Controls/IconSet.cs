using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// An icon set is a helper class that allows us to keep track of an icon reference
/// that we can then asynchronously update when the icon theme changes.
/// </summary>
/// <seealso cref="Eto.Drawing.Icon"/>
public class IconSet : IThemeable
{
    public string IconId { get; set; } = string.Empty;
    public IconSize Size { get; set; } = IconSize.Default;

    protected Icon? m_icon;
    protected Icon? m_iconHover;
    protected Icon? m_iconHigh;
    protected Icon? m_iconHighHover;
    protected Icon? m_iconDis;

    public IconSet(string iconId, IconSize size)
    {
        IconId = iconId;
        Size = size;
    }

    /// <summary>
    /// Retrieves the icon of this icon set for the given style.
    /// </summary>
    public bool TryGetIcon(IconStyle iconStyle, out Icon icon)
    {
        // Only exact flag values match; any other combination falls through to a live theme lookup
        // instead of a cached field.
        switch (iconStyle)
        {
            case IconStyle.Default:
                return (icon = m_icon) != null;
            case IconStyle.Hover:
                return (icon = m_iconHover) != null;
            case IconStyle.Highlighted:
                return (icon = m_iconHigh) != null;
            // Both flags together are one case, so highlighted-and-hovered has its own icon rather
            // than falling back to either flag.
            case IconStyle.Highlighted | IconStyle.Hover:
                return (icon = m_iconHighHover) != null;
            case IconStyle.Disabled:
                return (icon = m_iconDis) != null;
        }

        // Unmatched styles are resolved on each call against whatever theme is active now, and are
        // not cached.
        return ThemeRegistry.ActiveTheme.TryGetIcon(IconId, out icon, iconStyle, Size);
    }

    /// <summary>
    /// Response-ful version of <see cref="TryGetIcon(IconStyle, out Icon)"/>
    /// </summary>
    public Icon? GetIcon(IconStyle iconStyle) =>
        TryGetIcon(iconStyle, out var icon)
            ? icon : null;

    /// <summary>
    /// Updates the icons of this icon set based on the active theme.
    /// </summary>
    public virtual void UpdateTheme()
    {
        var theme = ThemeRegistry.ActiveTheme;

        // Every lookup that fails leaves its field unchanged, so stale icons from an earlier theme
        // survive; before the first update the fields are null and TryGetIcon returns false for
        // those styles.
        if (theme.TryGetIcon(IconId, out var icon, IconStyle.Default, Size))
        {
            m_icon = icon;
        }

        if (theme.TryGetIcon(IconId, out icon, IconStyle.Hover, Size))
        {
            m_iconHover = icon;
        }

        if (theme.TryGetIcon(IconId, out icon, IconStyle.Highlighted, Size))
        {
            m_iconHigh = icon;
        }

        if (theme.TryGetIcon(IconId, out icon, IconStyle.Highlighted | IconStyle.Hover, Size))
        {
            m_iconHighHover = icon;
        }

        if (theme.TryGetIcon(IconId, out icon, IconStyle.Disabled, Size))
        {
            m_iconDis = icon;
        }
    }
}
