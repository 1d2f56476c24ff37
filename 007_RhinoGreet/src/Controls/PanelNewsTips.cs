/*
 * Draws two stacked sections, news above tips, each a bold heading followed by bulleted link rows,
 * and opens a row's URL when the primary button is released over it. LayoutSections rebuilds
 * m_headings and m_links whenever either bound link list, the theme or the size changes. OnPaint
 * and HitTest only read those lists, so they draw and hit-test exactly what the last layout
 * produced. Mouse moves store the hovered row's index in m_hover, which drives the pointer cursor,
 * the underline in OnPaint and the tooltip.
 */
using System;
using System.Collections.Generic;
using Eto.Drawing;
using Eto.Forms;
using RhinoGreet.Layers;
using RhinoGreet.Models;

namespace RhinoGreet.Controls
{
    internal class PanelNewsTips : BaseDrawable
    {
        /// <summary>
        /// Prefix added to every label. Its length is used to split the bullet from the label text
        /// when measuring where the hover underline starts.
        /// </summary>
        protected const string Bullet = "•  ";
        protected readonly HoverToolTip m_tip;
        /// <summary>
        /// Top-left point and text of each heading that LayoutSection placed, in drawing order.
        /// </summary>
        protected readonly List<(Point, string)> m_headings = new List<(Point, string)>();
        /// <summary>
        /// One entry per laid-out row: the hit and draw rectangle, the fitted text, the pixel width
        /// of the bullet part, whether FitPath shortened the text (only such rows get a tooltip),
        /// and the source LinkData.
        /// </summary>
        protected readonly List<(Rectangle, string, int, bool, LinkData)> m_links = new List<(Rectangle, string, int, bool, LinkData)>();
        /// <summary>
        /// -1 means no row is hovered; otherwise this is an index into m_links.
        /// </summary>
        protected int m_hover = -1;

        public PanelNewsTips()
        {
            m_tip = new HoverToolTip(this);

            Height = Ruler.MarcomCardHeight;
            Width = Ruler.MarcomCardWidth;

            // The delegate ignores the incoming value and lays out from the model again. Because
            // both lists bind to it, a change to either one rebuilds both sections.
            var layoutChanged = Binding.Delegate(null, (PanelNewsTips _, IReadOnlyList<LinkData> _) => LayoutSections());
            var allLinks = Binding.Property((RhinoGreetModel m) => m.Legacy.NewsLinks);
            var allTips = Binding.Property((RhinoGreetModel m) => m.Legacy.TipsLinks);
            this.BindDataContext(layoutChanged, allLinks, DualBindingMode.OneWay);
            this.BindDataContext(layoutChanged, allTips, DualBindingMode.OneWay);
        }

        protected void LayoutSections()
        {
            m_headings.Clear();
            m_links.Clear();
            // Without a theme, a positive size and a model, both lists stay empty, so nothing is
            // painted or hit.
            if (m_theme != null && Width > 0 && Height > 0 && TryGetModel(out var vm))
            {
                var margin = Ruler.NewsTipsMargin;
                var left = margin.Left;
                var width = Width - margin.Horizontal;
                var height = Height - margin.Vertical;
                if (width > 0 && height > 0)
                {
                    var top = margin.Top;
                    // The odd pixel goes to tips. For example, an inner height of 301 gives news
                    // 150 and tips 301 - 150 = 151.
                    var halfHeight = height / 2;
                    LayoutSection(m_theme, vm.Legacy.NewsHeader, vm.Legacy.NewsLinks, left, top, width, halfHeight);
                    LayoutSection(m_theme, vm.Legacy.TipsHeader, vm.Legacy.TipsLinks, left, top + halfHeight, width, height - halfHeight);
                }
            }

            // Keeps m_hover a valid index after rows disappear, so OnPaint, OnMouseMove and
            // OnMouseUp never read past the rebuilt list.
            if (m_hover >= m_links.Count)
                m_hover = -1;
            // The tooltip is hidden because its rectangle came from the old layout.
            m_tip.Hide();
            Invalidate();
        }

        /// <summary>
        /// Places the heading at (x, y), then rows starting below the heading height plus
        /// NewsTipsHeadingGap, one row height plus NewsTipsRowGap apart. It stops at the first row
        /// whose bottom would pass y + budget. A null or empty list, or a non-positive budget, adds
        /// nothing, not even the heading.
        /// </summary>
        protected void LayoutSection(Layers.Theme theme, string header, IReadOnlyList<LinkData> links, int x, int y, int w, int budget)
        {
            if (links == null || links.Count == 0 || budget <= 0)
                return;
            var headingFont = theme.FontLargeBold;
            var bodyFont = theme.FontPrimary;
            var headingHeight = Ruler.MeasureHeight(headingFont);
            var rowHeight = Ruler.MeasureHeight(bodyFont);
            var limit = y + budget;
            m_headings.Add((new Point(x, y), header));
            var top = (float)(y + headingHeight + Ruler.NewsTipsHeadingGap);
            for (var i = 0; i < links.Count; i++)
            {
                // The trailing row gap is not counted against the limit. For example, y 10, budget
                // 100, heading 20, gap 4, row 18 and row gap 6 give rows at 34, 58 and 82. The
                // next row would start at 106 and end at 124, which passes 110, so it stops.
                if (top + rowHeight > limit)
                    break;
                var link = links[i];
                var text = Bullet + link.Label;
                // The text is shortened to fit w. The Item4 flag is set only when FitPath reports
                // a positive truncated value.
                var fit = Ruler.FitPath(bodyFont, text, w, out var size, out var truncated);
                // The bullet width is the whole fitted width minus the width of the text after the
                // bullet, which gives the underline's start. It is 0 when the fitted text is no
                // longer than the bullet itself.
                var bullet = fit.Length > Bullet.Length ? size.Width - Ruler.MeasureSize(bodyFont, fit.Substring(Bullet.Length)).Width : 0;
                var underline = truncated > 0;
                m_links.Add((new Rectangle(x, (int)top, size.Width, (int)rowHeight), fit, bullet, underline, link));
                top += rowHeight + Ruler.NewsTipsRowGap;
            }
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            LayoutSections();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            LayoutSections();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            var loc = e.Location;
            // Positions at or left of, or above, the top-left edge are ignored, so the hover state
            // stays as it was.
            if (loc.X <= 0 || loc.Y <= 0)
                return;

            var hit = HitTest((Point)loc);
            // The cursor, tooltip and repaint are touched only when the hovered row actually
            // changes.
            if (hit != m_hover)
            {
                m_hover = hit;
                Cursor = hit >= 0 ? Cursors.Pointer : Cursors.Default;
                var underline = hit >= 0 && m_links[hit].Item4;
                // Passes empty text and Rectangle.Empty unless the hovered row was shortened, so
                // full labels show no tooltip.
                m_tip.Track(underline ? m_links[hit].Item5.ToolTip : string.Empty, underline ? m_links[hit].Item1 : Rectangle.Empty);
                Invalidate();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            m_tip.Hide();
            if (m_hover != -1)
            {
                m_hover = -1;
                Cursor = Cursors.Default;
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A press is marked handled only while a row is hovered.
            if (m_hover >= 0)
                e.Handled = true;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // The URL comes from m_hover, set by the last move, rather than from a new hit test of
            // the release point.
            if (MouseButtons.Primary == e.Buttons && m_hover >= 0 && TryGetModel(out var vm))
            {
                m_tip.Hide();
                vm.Legacy.OpenNewsTipLink(m_links[m_hover].Item5.Url);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_theme == null)
                return;

            var gx = e.Graphics;

            using (var inkBrush = new SolidBrush(m_theme.Ink))
            {
                foreach (var (location, heading) in m_headings)
                    gx.DrawText(m_theme.FontLargeBold, inkBrush, location.X, location.Y, heading);
            }

            var font = m_theme.FontPrimary;
            using var grayBrush = new SolidBrush(m_theme.InkDarkGray);
            using var inkUnderlineBrush = new SolidBrush(m_theme.Ink);
            using var underlinePen = new Pen(m_theme.Ink, 1);
            for (var i = 0; i < m_links.Count; i++)
            {
                var (rect, text, _, _, _) = m_links[i];
                // The hovered row is drawn in ink with an underline; all other rows use the dark
                // gray brush.
                var hovered = (i == m_hover);
                gx.DrawText(font, hovered ? inkUnderlineBrush : grayBrush, rect.X, rect.Y, text);
                if (hovered)
                {
                    // The underline sits one pixel above the row bottom and starts after the
                    // bullet width, so the bullet itself is never underlined.
                    var baseline = rect.Y + rect.Height - 1;
                    gx.DrawLine(underlinePen, rect.X + m_links[i].Item3, baseline, rect.X + rect.Width, baseline);
                }
            }

            // The tooltip is drawn last so it lies over the link text.
            m_tip.Draw(gx, m_theme, Size);
        }

        /// <summary>
        /// Linear scan that returns the first row whose rectangle holds the point, or -1.
        /// </summary>
        protected int HitTest(Point pt)
        {
            for (var i = 0; i < m_links.Count; i++)
            {
                var (rect, _, _, _, _) = m_links[i];
                if (rect.Contains(pt))
                    return i;
            }
            return -1;
        }
    }
}
