/*
 * Themed drawable that fills its whole surface with the theme's tray drop color while
 * ShowDropBorder is set, and otherwise paints only what the base paints.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components
{
    public class EditorDrop : BaseDrawable
    {
        protected readonly int m_dropBorderThickness = 2;

        protected bool m_showDropBorder;
        /// <summary>
        /// Starts transparent and is replaced with the theme's drop color on each theme change.
        /// </summary>
        protected Color m_dropColor = Colors.Transparent;

        public BindableBinding<EditorDrop, bool> ShowDropBorderBinding
        {
            get
            {
                return new BindableBinding<EditorDrop, bool>
                    (this, Binding.Property<bool>(nameof(ShowDropBorder)));
            }
        }

        public bool ShowDropBorder
        {
            get { return m_showDropBorder; }
            set
            {
                // Repaints only on a real change, so the highlight appears or disappears as soon
                // as the flag flips.
                if (m_showDropBorder != value)
                {
                    m_showDropBorder = value;
                    OnPropertyChanged(nameof(ShowDropBorder));
                    Invalidate();
                }
            }
        }



        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();

            m_dropColor = Theme.TrayDropColor;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (m_showDropBorder)
            {
                // Clear fills the entire surface, not just a strip along the edges.
                e.Graphics.Clear(m_dropColor);
            }
        }
    }
}
