/*
 * Hosts a row or column of TrayTab controls in a StackLayout that follows the given orientation.
 * It can draw a separator on the right edge when vertical, or the top edge when horizontal. Tabs
 * made by either New overload get their DrawSeparator bound to the strip's own flag, while Add
 * inserts a tab without that binding. On every resize each tab is stretched across the strip's
 * cross axis. Compact hides or shows the whole strip and raises CompactChanged.
 */
using RhinoCodeEditor.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RhinoCodeEditor.Components
{
    public class TrayTabs : BaseDrawable, IEnumerable<TrayTab>
    {
        protected const int BORDER_WIDTH = 1;
        protected readonly Eto.Forms.Orientation m_orientation;

        /// <summary>
        /// Set as Content in the constructor; every tab lives in its Items, which the enumerator
        /// and RecomputeLayout walk.
        /// </summary>
        protected readonly Eto.Forms.StackLayout m_tabs = new();
        protected bool m_drawSeparator;

        public Eto.Forms.BindableBinding<TrayTabs, bool> DrawSeparatorBinding => new(this, Eto.Forms.Binding.Property<bool>(nameof(DrawSeparator)));
        public bool DrawSeparator
        {
            get => m_drawSeparator;
            set
            {
                if (m_drawSeparator != value)
                {
                    m_drawSeparator = value;
                    OnPropertyChanged(nameof(DrawSeparator));
                    Invalidate();
                }
            }
        }

        public Eto.Forms.BindableBinding<TrayTabs, bool> CompactBinding => new(this, Eto.Forms.Binding.Property<bool>(nameof(Compact)));
        public bool Compact
        {
            // Compact is the inverse of Visible and has no field of its own.
            get => !Visible;
            set
            {
                // Visible equal to value means the compact state is about to change. Repeated
                // assignments of the same value do nothing and raise no event.
                if (Visible == value)
                {
                    Visible = !value;
                    CompactChanged?.Invoke(this, new EventArgs());
                }
            }
        }
        public event EventHandler CompactChanged;

        public TrayTabs(Eto.Forms.Orientation orientation)
        {
            m_orientation = orientation;
            m_tabs.Orientation = orientation;
            Content = m_tabs;
        }

        public TrayTab New()
        {
            var tab = new TrayTab(m_orientation);

            // Binds the new tab's separator flag to this strip's DrawSeparator so it follows later
            // changes.
            tab.DrawSeparatorBinding.Bind(this, c => c.DrawSeparator);
            m_tabs.Items.Add(tab);

            return tab;
        }

        public TrayTab New(Icons icon)
        {
            var tab = new TrayTab(m_orientation, icon);

            tab.DrawSeparatorBinding.Bind(this, c => c.DrawSeparator);
            m_tabs.Items.Add(tab);

            return tab;
        }

        public void Add(TrayTab tab)
        {
            // Unlike New, this neither binds the tab's DrawSeparator nor sizes the tab until the
            // next size change.
            m_tabs.Items.Add(tab);
        }

        protected override void OnPaint(Eto.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            if (Theme == null)
            { return; }

            if (m_drawSeparator)
            {
                var g = e.Graphics;
                var bounds = e.ClipRectangle;

                using var borderBrush = new Eto.Drawing.SolidBrush(Theme.BorderColor);
                using var border = new Eto.Drawing.Pen(borderBrush, BORDER_WIDTH);

                if (Eto.Forms.Orientation.Vertical == m_orientation)
                {
                    var x = bounds.Width - BORDER_WIDTH;
                    g.DrawLine(border, x, 0, x, bounds.Height);
                }
                else
                {
                    g.DrawLine(border, 0, 0, bounds.Width, 0);
                }
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Tabs only size their own axis, so the strip stretches them across the other one
            // whenever it resizes.
            RecomputeLayout();
        }

        protected void RecomputeLayout()
        {
            // Items that are not TrayTab controls are skipped. Vertical strips set each tab's
            // Width and horizontal strips set Height.
            foreach (var tab in m_tabs.Items.Select(i => i.Control).OfType<TrayTab>())
            {
                switch (m_orientation)
                {
                    case Eto.Forms.Orientation.Vertical:
                        tab.Width = Width;
                        break;
                    default:
                        tab.Height = Height;
                        break;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Yields the TrayTab controls in layout order and skips any other items in the stack.
        /// </summary>
        public IEnumerator<TrayTab> GetEnumerator()
        {
            foreach (var item in m_tabs.Items)
            {
                if (item.Control is TrayTab tab)
                { yield return tab; }
            }
        }
    }
}
