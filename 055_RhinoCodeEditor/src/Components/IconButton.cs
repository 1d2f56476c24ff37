/*
 * IconButton draws a single themed icon centred in its area and acts as a clickable, optionally
 * toggled button. Toggled, hover and enabled state combine into an IconStyle, and the theme
 * supplies the image for that style. Each change to that state triggers a repaint. Mouse release
 * raises Click while the button is enabled. Painting is skipped until a theme is present.
 */
using System;
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
	public class IconButton : BaseDrawable
	{
		/// <summary>
		/// Identifies which icon the theme draws; it is fixed at construction.
		/// </summary>
		protected readonly Icons m_icon;
        protected bool m_toggled;
        protected bool m_hover;

        /// <summary>
        /// Each access builds a new binding over the "Toggled" property, which raises its change
        /// notification from the setter below.
        /// </summary>
        public BindableBinding<IconButton, bool> ToggledBinding => new BindableBinding<IconButton, bool>(this, Binding.Property<bool>("Toggled"));
        public bool Toggled
        {
            get => m_toggled;
            set
            {
                // Writing the same value is ignored, so no change notification or repaint happens.
                if (m_toggled != value)
                {
                    m_toggled = value;
                    OnPropertyChanged("Toggled");
                    Invalidate();
                }
            }
        }

        public BindableBinding<IconButton, string> TooltipBinding => new BindableBinding<IconButton, string>(this, Binding.Property<string>("ToolTip"));

        public event EventHandler Click;

		public IconButton(Icons icon)
        {
            m_icon = icon;
            Size = Ruler.GetSizeOf(IconSize.Compact);
        }

        protected override void OnPaint(PaintEventArgs e)
		{
            // Theme is set after OnSizeChanged...
            if (Theme is null)
                return;

            var g = e.Graphics;
			var clip = e.ClipRectangle;
            IconStyle style;
            // A toggled button paints with Off|Toggled. Hover adds the Hover flag. When not
            // hovering, the expression ORs the style with itself and leaves it unchanged. A
            // disabled button always uses plain Off.
            if (Enabled)
            {
                style = m_toggled ? (IconStyle.Off | IconStyle.Toggled) : IconStyle.Off;
                style |= m_hover ? IconStyle.Hover : style;
            }
            else
            {
                style = IconStyle.Off;
            }
            if (Theme.TryGetIcon(m_icon, out var icon, style))
            {
                int s = Ruler.GetSizeOf(IconSize.Compact).Width;
                // This centres the icon in the clip rectangle. For example, a width of 24 with s =
                // 16 gives an offset of 4. Convert.ToInt32 rounds halves to even, so (25 - 16) / 2
                // = 4.5 becomes 4.
                int w = Convert.ToInt32((clip.Width - s) / 2.0f);
                int h = Convert.ToInt32((clip.Height - s) / 2.0f);
                g.DrawImage(icon, w, h, s, s);
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            // Clears hover so a button that is disabled while under the pointer does not keep its
            // hover look.
            m_hover = false;
            Invalidate();
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Hover is only recorded while enabled. Leaving clears it in every case.
            if (Enabled)
            {

                m_hover = true;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            m_hover = false;
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Click fires on any mouse release over an enabled button, then the button repaints.
            if (Enabled)
            {
                Click?.Invoke(this, e);
                Invalidate();
            }
        }
    }
}
