/*
 * Draws a small filled 6 by 6 dot, centered in the clip rectangle, while IsModified is set. The
 * dot takes the color of the optional message kind, or the theme's active text color when no kind
 * is given.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

public class MarkerDot : BaseDrawable
{
    protected readonly MessageKind? m_kind;

    protected bool m_marked = false;

    public BindableBinding<MarkerDot, bool> IsModifiedBinding
        => new BindableBinding<MarkerDot, bool>(this, Binding.Property<bool>(nameof(IsModified)));

    public bool IsModified
    {
        get => m_marked;
        set
        {
            // Equal values return early, so no change notification or repaint is raised.
            if (m_marked == value)
                return;
            m_marked = value;
            OnPropertyChanged(nameof(IsModified));
            Invalidate();
        }
    }

    protected readonly Size m_size = new Size(6, 6);

    public MarkerDot(MessageKind? kind = null)
    {
        m_kind = kind;
        Size = m_size;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        // Without a theme there are no colors to draw with, so nothing is painted, not even for a
        // marked dot.
        if (Theme is null)
            return;

        if (m_marked)
        {
            var color = m_kind.HasValue ? Theme.GetMessageColor(m_kind.Value) : Theme.TextActiveColor;
            var point = e.ClipRectangle.AtCenter(m_size);
            e.Graphics.FillEllipse(color, new RectangleF(point, m_size));
        }
    }
}
