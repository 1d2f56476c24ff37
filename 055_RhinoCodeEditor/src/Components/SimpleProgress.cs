/*
 * Animated busy bar. Setting IsBusy to true registers the control with the shared
 * PictureProcessor, NextFrame asks for a repaint, and each paint draws a row of themed blocks
 * shifted right by the speed. Nothing is drawn while not busy or before a theme is set.
 */
using RhinoCodeEditor.UI;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Models;
using Rhino.Runtime.Code.Editor.UI;
using PictureProcessor = RhinoCodeEditor.UI.PictureProcessor;

namespace RhinoCodeEditor.Components
{
    public class SimpleProgress : BaseDrawable, IPicture
    {
        protected readonly ProgressMessageKind m_kind;

        protected readonly int m_height;
        protected readonly int m_width;
        protected bool m_busy;
        protected int m_spacing;
        protected int m_speed;
        protected int m_offset;

        protected Color m_color = Colors.Transparent;

        public BindableBinding<SimpleProgress, bool> IsBusyBinding => new BindableBinding<SimpleProgress, bool>(this,
            Binding.Property<bool>(nameof(IsBusy)));

        public bool IsBusy { get => m_busy;
            set {
                // Registration happens only on a change to true; going false stops the drawing and
                // makes HasFrames false.
                if (m_busy != value)
                {
                    m_busy = value;
                    OnPropertyChanged(nameof(IsBusy));

                    if (m_busy)
                    {
                        PictureProcessor.Instance.Draw(this);
                    }
                }
            } }

        public SimpleProgress(ProgressMessageKind busyKind, int height, int width = 128, int spacing = 6, int speed = 4)
        {
            m_kind = busyKind;
           
            m_height = height;
            m_width = width;
            m_spacing = spacing;
            m_speed = speed;

            BackgroundColor = Colors.Transparent;
        }

        public virtual bool HasFrames => m_busy;

        public virtual void NextFrame()
        {
            Invalidate();
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            // The block colour comes from the message kind given at construction and stays
            // transparent until a theme is applied.
            m_color = Theme.GetMessageColor(m_kind);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (Theme == null)
            {
                return;
            }

            if (!m_busy)
                return;

            var g = e.Graphics;
            var r = e.ClipRectangle;

            // One period is a block plus its gap; the defaults 128 and 6 give 134.
            var space = m_width + m_spacing;

            if (m_offset >= space)
                m_offset = 0;

            // Starting one period to the left of the offset lets a partly visible block slide in
            // from the left edge. With offset 0, blocks are drawn at -134, 0, 134 and so on until
            // the drawing passes the width.
            var start = m_offset - space;

            while (start < r.Width)
            {
                g.FillRectangle(m_color, new RectangleF(start, 0, m_width, m_height));
                start += space;
            }
            // Each paint moves the pattern by the speed, 4 by default, so the animation advances
            // only as often as repaints happen; the offset returns to 0 once it reaches the
            // period.
            m_offset += m_speed;
        }
    }
}
