/*
 * Draws a thin themed line, vertical by default, centred in a strip whose length follows the
 * compact or default icon size. Layout values are worked out in OnThemeChanged, which the Compact
 * setter runs again when a theme is already set, and OnPaint draws from them.
 */
using RhinoCodeEditor.UI;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.UI;
using Rhino.Runtime.Code;

namespace RhinoCodeEditor.Components
{
    public class Separator : BaseDrawable
    {
        protected static readonly int s_thickness = 1;
        protected Color m_separator = Colors.Black;
        /// <summary>
        /// Gap left at each end of the line.
        /// </summary>
        protected int m_separatorOffset;
        protected Orientation m_orientation = Orientation.Vertical;
        protected bool m_compact;
        protected int m_length;

        public BindableBinding<Separator, bool> CompactBinding => new BindableBinding<Separator, bool>(this,
            Binding.Property<bool>(nameof(Compact)));

        public bool Compact { get => m_compact; set { m_compact = value;
                // Without a theme the new value is only stored, and it takes effect on the next
                // theme change.
                if (Theme == null) { return; }
                OnThemeChanged();
            } }

        public Separator(bool compact = false, Orientation orientation = Orientation.Vertical)
        {
            m_compact = compact;
            m_orientation = orientation;
            Enabled = false;
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            m_separator = Theme.BorderColor;
            // Compact uses a 2-pixel gap at each end, the default size a 4-pixel gap.
            m_separatorOffset = m_compact ? 2 : 4;

            // The line length matches the icon size along the separator's direction: width when
            // horizontal, height when vertical. The control's thickness across it is set to 5 or
            // 10 pixels.
            var size = Ruler.GetSizeOf(m_compact ? IconSize.Compact : IconSize.Default);

            switch (m_orientation)
            {
                case Orientation.Horizontal:

                    m_length = size.Width;
                    Height = m_compact ? 5 : 10;

                    break;
                case Orientation.Vertical:
                default:

                    m_length = size.Height;
                    Width = m_compact ? 5 : 10;

                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (var border = new Pen(m_separator, s_thickness))
            {
                switch (m_orientation)
                {
                    case Orientation.Horizontal:
                        float y = Height / 2f;
                        // The line is shortened by the gap at both ends and centred across Width.
                        // For example, length 24 with gap 4 gives 16, and in a 24-wide control it
                        // runs from x = 4 to x = 20.
                        float l = m_length - (2 * m_separatorOffset);
                        float x = (Width - l) / 2f;

                        e.Graphics.DrawLine(border, x, y, x + l, y);
                        break;

                    case Orientation.Vertical:
                    default:
                        // Same rule turned upright, centred at Width / 2; a Width of 10 puts the
                        // line at x = 5.
                        float ll = m_length - (2 * m_separatorOffset);
                        float xx = Width / 2f;
                        float yy = (Height - ll) / 2f;

                        e.Graphics.DrawLine(border, xx, yy, xx, yy + ll);
                        break;
                }
            }
        }
    }
}
