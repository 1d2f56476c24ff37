/*
 * Shows a themed icon whose image changes with highlight, hover and enabled state. An icon set
 * holds the icon id and size. Changing either of these, or the theme, refreshes the set and then
 * the picture. Highlight and hover changes only pick another style from the current set. Mouse
 * enter and leave drive the hover flag only while the control is enabled.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.Components;
using RhinoCodeEditor.Themes;
using System;

namespace RhinoCodeEditor.Controls;

public abstract class BaseIconView : ImageView, IThemeable
{
    protected readonly IconSet m_iconSet;
    protected bool m_isHigh = false;
    protected bool m_isHover = false;

    public string IconId
    {
        get => m_iconSet.IconId;
        set
        {
            if (value != m_iconSet.IconId)
            {
                m_iconSet.IconId = value;
                UpdateTheme();
            }
        }
    }

    public bool Compact
    {
        get => m_iconSet.Size == IconSize.Compact;
        set
        {
            var compact = m_iconSet.Size == IconSize.Compact;
            if (value != compact)
            {
                m_iconSet.Size = value ? IconSize.Compact : IconSize.Default;
                UpdateTheme();
            }
        }
    }

    public bool Highlighted
    {
        get => m_isHigh;
        set
        {
            m_isHigh = value;
            UpdateImage();
        }
    }

    public bool Hover
    {
        get => m_isHover;
        set
        {
            m_isHover = value;
            UpdateImage();
        }
    }

    public BaseIconView(string iconId, bool compact = false)
    {
        m_iconSet = new IconSet(iconId, compact ? IconSize.Compact : IconSize.Default);
        UpdateImage();
    }

    public virtual void UpdateTheme()
    {
        m_iconSet.UpdateTheme();
        UpdateImage();
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
        // Clears hover so a control disabled under the pointer does not keep its hover look, since
        // mouse leave skips hover while disabled.
        m_isHover = false;
        UpdateImage(); // To display the disable icon
    }

    /// <summary>
    /// Builds the style by OR-ing flags: Highlighted or Default first, then Hover while hovered,
    /// then Disabled while disabled; a hovered, highlighted, enabled view asks for Highlighted plus
    /// Hover.
    /// </summary>
    protected virtual void UpdateImage()
    {
        var style = m_isHigh ? IconStyle.Highlighted : IconStyle.Default;
        style |= m_isHover ? IconStyle.Hover : style;
        style |= Enabled ? style : IconStyle.Disabled;

        Image = m_iconSet.GetIcon(style);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        base.OnMouseEnter(e);
        if (Enabled)
            Hover = true;
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        if (Enabled)
            Hover = false;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.Unbind();
        }

        base.Dispose(disposing);
    }
}
