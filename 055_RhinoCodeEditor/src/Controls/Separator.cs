/*
 * Draws a one-pixel vertical line in the active theme's border color, centered in the control.
 * UpdateTheme caches the color, icon size, inset and width from the theme, and OnPaint only reads
 * those cached values, which is why changing Compact reruns UpdateTheme before invalidating.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Themes;

namespace RhinoCodeEditor.Controls;

/// <summary>
/// A theme-aware separator implementation.
/// This is a vertical separator.
/// </summary>
public sealed class Separator : BaseDrawable
{
    const int _thickness = 1;
    int _separatorOffset;

    bool _compact = false;
    public bool Compact
    {
        get => _compact;
        set
        {
            _compact = value;

            // Update the theme to get the right size and the right pen style.
            UpdateTheme();

            // Redraw ourselves.
            Invalidate();
        }
    }

    Color _separator = Colors.Black;
    Size _separatorSize = Size.Empty;

    public Separator(bool compact = false)
    {
        // Sets the field directly rather than through Compact, so no theme lookup or repaint
        // happens here.
        _compact = compact;
        Enabled = false;
    }

    public override void UpdateTheme()
    {
        var theme = ThemeRegistry.ActiveTheme;

        _separator = theme.BorderColor;
        _separatorSize = theme.GetIconSize(_compact ? IconSize.Compact : IconSize.Default);

        _separatorOffset = _compact ? 2 : 4;

        Width = _compact ? 5 : 10;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        // Calculate positions
        var centerX = Width / 2f;
        // Line length is the theme icon height minus the inset at each end; for a 20-pixel icon,
        // compact gives 16 and default gives 12.
        var separatorHeight = _separatorSize.Height - 2 * _separatorOffset;
        var topY = (Height - separatorHeight) / 2f;
        var bottomY = topY + separatorHeight;

        using var pen = new Pen(_separator, _thickness);

        e.Graphics.DrawLine(pen, centerX, topY, centerX, bottomY);
    }
}
