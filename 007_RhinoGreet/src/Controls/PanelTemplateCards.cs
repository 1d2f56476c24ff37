/*
 * Shows the template list as cards with a header row on top and, when custom templates exist, a
 * second header after them, and keeps one selected card in step with the view model's
 * SelectedTemplate. Selection arrives from the SelectedTemplate binding through SelectFile, from
 * clicks on cards, and from FindDefaultSelection when the list is refreshed; clicks and refreshes
 * write it back through PublishSelection. LayoutRegions splits the control into header and card
 * boxes on resize, RowTop and HitTest map between card indices and y positions including the
 * mid-list header, and OnPaint records the make-default button rectangle that the mouse handlers
 * then test. Height is set from the file count, and ScrollToSelected defers scrolling until the
 * enclosing Scrollable has a real viewport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using RhinoGreet.Layers;
using RhinoGreet.Models;

namespace RhinoGreet.Controls
{
    /// <summary>
    /// The template-card file list rendered as fixed-height cards: a small
    /// preview thumbnail (aspect-preserved and scaled down to fit, or a
    /// plain placeholder rectangle while absent), the file name wrapped
    /// onto up to two lines, and the default mark on the preferred card.
    /// The selected card offers a button that marks it as preferred.
    /// A single selection -- the preferred card, else the millimetre
    /// small-object-tolerance card, else a card whose name mentions small
    /// and millimeter -- and a double-click opens the card's template.
    /// Custom templates come first, under their own header, followed by
    /// a second header for the remaining templates.
    /// </summary>
    internal class PanelTemplateCards : PanelFiles
    {
        /// <summary>
        /// Count of custom templates; RowTop, HitTest and OnPaint treat the first m_split entries
        /// of m_files as the custom block, with the second header between it and the rest.
        /// </summary>
        protected int m_split;
        /// <summary>
        /// Pending request to bring the selection into view; it lasts until ScrollToSelected finds
        /// a usable Scrollable parent or there is no selection.
        /// </summary>
        protected bool m_scrollToSelected;
        /// <summary>
        /// Whether the pointer is over the make-default button; drives the button's hover look.
        /// </summary>
        protected bool m_btnHover;
        /// <summary>
        /// Set once a selection came from a click or from the binding; a refresh then keeps that
        /// template if it is still listed instead of falling back to the default.
        /// </summary>
        protected bool m_userSelected;
        /// <summary>
        /// Tolerance that marks the default millimetre template, compared within 1e-9.
        /// </summary>
        protected const double SmallObjectTolerance = 0.001;
        protected Rectangle m_headerBox = Rectangle.Empty;
        protected Rectangle m_fileBox = Rectangle.Empty;
        /// <summary>
        /// Index into m_files, or -1 for no selection.
        /// </summary>
        protected int m_selected = -1;
        /// <summary>
        /// Make-default button from the last paint; empty unless the selected card drew one.
        /// </summary>
        protected Rectangle m_btnDefault = Rectangle.Empty;

        /// <summary>
        /// A SelectedTemplate change made outside this panel moves the
        /// card highlight and scrolls to it.
        /// </summary>
        public PanelTemplateCards()
        {
            var select = Binding.Delegate<PanelTemplateCards, GreetFile>(null, (_, file) => SelectFile(file));
            this.BindDataContext(
                select,
                Binding.Property((RhinoGreetModel m) => m.SelectedTemplate),
                DualBindingMode.OneWay);
        }

        /// <summary>
        /// Files not in the list and the already selected index are ignored, which also ends the
        /// round trip when PublishSelection sets SelectedTemplate and the binding calls back here.
        /// </summary>
        protected void SelectFile(GreetFile file)
        {
            var index = IndexOf(file);
            if (index < 0 || index == m_selected) return;

            m_selected = index;
            m_userSelected = true;
            m_scrollToSelected = true;
            ScrollToSelected();
            Invalidate();
        }

        /// <summary>
        /// Single clicks only select; opening a template takes a double-click.
        /// </summary>
        protected override bool ActivateOnSingleClick
        {
            get { return false; }
        }

        protected override GreetFiles GetFiles(RhinoGreetModel vm)
        {
            return vm.Templates;
        }

        protected override void Activate(RhinoGreetModel vm, GreetFile file)
        {
            vm.OpenTemplate(file);
        }

        protected override void OnFilesRefreshed()
        {
            // A user choice wins while its template is still in the list; otherwise the default is
            // picked, or -1 when nothing matches.
            var userIndex = m_userSelected ? IndexOf(m_vm?.SelectedTemplate) : -1;
            var selected = userIndex >= 0 ? userIndex : FindDefaultSelection();
            // The |= keeps any request still pending and adds one when the index moved.
            m_scrollToSelected |= selected != m_selected;
            m_selected = selected;
            // Pushes the result back so the view model holds the same card, or null when nothing
            // is selected.
            PublishSelection();

            m_split = m_files.Count(file => file.IsCustom);
            // Height covers the top header, every card, and the second header when custom
            // templates exist: 3 files with 1 custom, 30-high headers and 60-high cards give 30 +
            // 180 + 30 = 240.
            Height = Ruler.TemplateCardHeaderHeight + m_files.Count * Ruler.TemplateCardHeight
                + (m_split > 0 ? Ruler.TemplateCardHeaderHeight : 0);
            ScrollToSelected();
        }

        /// <summary>
        /// Top of the given card in local coordinates, accounting for the
        /// mid-list header row after the custom templates.
        /// </summary>
        protected int RowTop(int index)
        {
            // Cards at or after m_split sit one header lower: with m_split 2, 60-high cards and a
            // 30-high header, index 2 starts 150 below the card box top instead of 120.
            var top = m_fileBox.Y + index * Ruler.TemplateCardHeight;
            if (m_split <= 0 || index < m_split) return top;
            return top + Ruler.TemplateCardHeaderHeight;
        }

        /// <summary>
        /// Scrolls the enclosing Scrollable so the selection is fully
        /// visible; a queued request stays pending until the parent has a
        /// real viewport.
        /// </summary>
        protected void ScrollToSelected()
        {
            if (!m_scrollToSelected) return;
            if (m_selected < 0) { m_scrollToSelected = false; return; }

            // Without a Scrollable parent that has a positive viewport height, the request stays
            // pending for a later refresh or resize.
            if (!(Parent is Scrollable sc) || sc.ClientSize.Height <= 0) return;
            m_scrollToSelected = false;

            var top = RowTop(m_selected);
            var bottom = top + Ruler.TemplateCardHeight;
            var p = sc.ScrollPosition;
            // Scrolls the least amount: the card's top to the viewport top when it is above, or
            // its bottom to the viewport bottom when below; a card at 300–360 in a 200-high
            // viewport at 0 scrolls to 160.
            if (top < p.Y) sc.ScrollPosition = new Eto.Drawing.Point(p.X, top);
            else if (bottom > p.Y + sc.ClientSize.Height)
                sc.ScrollPosition = new Eto.Drawing.Point(p.X, bottom - sc.ClientSize.Height);
        }

        #region Helpers

        /// <summary>
        /// Default card: the preferred card; else the millimetre card with
        /// the small-object tolerance; else a card named small/millimeter.
        /// </summary>
        protected int FindDefaultSelection()
        {
            // Three passes in priority order, each returning its first match; -1 when no pass
            // matches.
            for (int i = 0; i < m_files.Count; i++)
            {
                if (m_files[i].IsPreferred)
                    return i;
            }

            for (int i = 0; i < m_files.Count; i++)
            {
                var f = m_files[i];
                // Settings must be present before units and tolerance are compared.
                if (f.HasSettings
                    && Rhino.UnitSystem.Millimeters == f.Units
                    && Math.Abs(f.Tolerance - SmallObjectTolerance) < 1e-9)
                    return i;
            }

            for (int i = 0; i < m_files.Count; i++)
            {
                // Both words must appear, in any letter case and order.
                var with = m_files[i].FileName; if (with.IndexOf("small", StringComparison.OrdinalIgnoreCase) >= 0 && with.IndexOf("millimeter", StringComparison.OrdinalIgnoreCase) >= 0)
                    return i;
            }

            return -1;
        }

        protected int IndexOf(GreetFile file)
        {
            if (file != null)
            {
                for (int i = 0; i < m_files.Count; i++)
                {
                    // Matching goes through Equals, so it follows whatever equality GreetFile
                    // defines.
                    if (m_files[i].Equals(file))
                        return i;
                }
            }

            return -1;
        }

        protected void PublishSelection()
        {
            if (null != m_vm)
            {
                m_vm.SelectedTemplate = m_selected >= 0 && m_selected < m_files.Count
                    ? m_files[m_selected]
                    : null;
            }
        }

        #endregion Helpers

        #region Events

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The boxes depend on Width and Height, and a resize may give the parent a usable
            // viewport, so a pending scroll is retried.
            LayoutRegions();
            ScrollToSelected();
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Repaints only when the pointer moves onto or off the button.
            var btnHover = HitButton((Point)e.Location);
            if (btnHover != m_btnHover)
            {
                m_btnHover = btnHover;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // A click on the make-default button marks the selected card
            // as the preferred template.
            if (MouseButtons.Primary == e.Buttons
                    && null != m_vm
                    && HitButton((Point)e.Location)
                    && m_selected >= 0 && m_selected < m_files.Count)
            {
                // Marking the event handled and returning before base.OnMouseUp keeps a button
                // press from also running the base handler and the card selection below.
                e.Handled = true;
                m_btnHover = false;
                m_vm.SetPreferredTemplate(m_files[m_selected]);
                Invalidate();
                return;
            }

            base.OnMouseUp(e);
            // After the base handler, a primary click on a different card selects it without
            // opening it.
            if (MouseButtons.Primary != e.Buttons) return;

            var clicked = HitTest((Point)e.Location);
            if (clicked >= 0 && clicked != m_selected)
            {
                m_selected = clicked;
                m_userSelected = true;
                PublishSelection();
                Invalidate();
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (MouseButtons.Primary != e.Buttons || null == m_vm) return;

            // A double-click on the make-default button is swallowed, so it never opens the
            // template.
            if (HitButton((Point)e.Location))
            {
                e.Handled = true;
                return;
            }

            var clicked = HitTest((Point)e.Location);
            if (clicked >= 0)
            {
                // The double-clicked card is selected and published before it is opened.
                m_selected = clicked;
                m_userSelected = true;
                PublishSelection();
                e.Handled = true;
                Activate(m_vm, m_files[clicked]);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (m_theme == null || Width <= 0 || Height <= 0) return;

            var graphics = e.Graphics;

            // The top header names the custom templates when there are any;
            // the regular header then follows the custom cards.
            if (m_headerBox.Width > 0)
            {
                // With custom templates, the top header shows the custom header text and the
                // regular title moves to the divider row after the custom cards; otherwise the top
                // header shows the title.
                var title = m_vm?.Legacy.TemplateListHeader ?? string.Empty;
                var secondary = m_vm?.Legacy.TemplateCustomListHeader ?? string.Empty;
                DrawHeader(graphics, m_headerBox, m_split > 0 ? secondary : title);
                if (m_split > 0)
                {
                    // Matches RowTop: the divider fills the slot between the last custom card and
                    // the first regular one.
                    var dividerTop = m_fileBox.Y + m_split * Ruler.TemplateCardHeight;
                    DrawHeader(graphics,
                        new Rectangle(m_headerBox.X, dividerTop, m_headerBox.Width, Ruler.TemplateCardHeaderHeight),
                        title);
                }
            }

            // Reset on each paint; DrawCard sets it again only for a selected card that shows the
            // button.
            m_btnDefault = Rectangle.Empty;
            if (m_fileBox.Width > 0 && m_fileBox.Height > 0)
            {
                for (int i = 0; i < m_files.Count; i++)
                {
                    var rect = new Rectangle(m_fileBox.X, RowTop(i), m_fileBox.Width, Ruler.TemplateCardHeight);
                    DrawCard(graphics, rect, m_files[i], i == m_selected, i == m_hover);
                }
            }
        }

        /// <summary>
        /// A header row: the text centred horizontally and vertically in
        /// its box.
        /// </summary>
        protected void DrawHeader(Graphics graphics, Rectangle box, string text)
        {
            var font = m_theme.FontMedium;
            using (var ink = new SolidBrush(m_theme.InkGray))
            {
                var x = box.X + Ruler.CenterTextX(font, box.Width, text, out var w);
                var y = box.Y + Ruler.CenterTextY(font, box.Height, out var h);

                graphics.DrawText(font, ink, x, y, text);
            }
        }

        protected override int HitTest(Point pt)
        {
            // Maps a point to a card index, or -1 for points outside the cards or on the second
            // header.
            if (!m_fileBox.Contains(pt)) return -1;

            var y = pt.Y - m_fileBox.Y;
            if (y < 0) return -1;

            // Below the custom block the header height is subtracted, and a point still inside the
            // custom range was on the header: with m_split 2, 60-high cards and a 30 header, y 130
            // becomes 100 and misses, while y 150 becomes 120, card 2.
            if (m_split > 0 && y >= m_split * Ruler.TemplateCardHeight)
            {
                y -= Ruler.TemplateCardHeaderHeight;
                if (y < m_split * Ruler.TemplateCardHeight) return -1;
            }

            var index = y / Ruler.TemplateCardHeight;
            if (index < 0 || index >= m_files.Count) return -1;
            return index;
        }

        protected bool HitButton(Point pt)
        {
            // The button must also lie inside the card box; an empty rectangle never matches.
            return m_btnDefault.Width > 0 && m_btnDefault.Contains(pt) && m_fileBox.Contains(pt);
        }

        protected void DrawCard(Graphics graphics,
                                Rectangle row,
                                GreetFile file,
                                bool selected,
                                bool hover)
        {
            var theme = m_theme;

            if (selected)
            {
                using (var brush = new SolidBrush(theme.ListSelection))
                    graphics.FillRectangle(brush, row);
            }
            else if (hover)
            {
                using (var brush = new SolidBrush(theme.NavBarHover))
                    graphics.FillRectangle(brush, row);
            }

            // Thumbnail: the preview image, or a placeholder bar while absent.
            var tw = Ruler.TemplateCardThumbWidth;
            var th = Ruler.TemplateCardThumbHeight;
            var tx = row.X + Ruler.TemplateCardPadding;
            // The thumbnail box sits at a fixed left padding, centred vertically in the row.
            var ty = row.Y + (row.Height - th) / 2;
            var thumb = new Rectangle(tx, ty, tw, th);
            var image = file.Preview;
            if (null != image)
            {
                graphics.DrawImage(image, FitDown(image, thumb));
            }
            else
            {
                using (var fill = new SolidBrush(theme.TemplateThumbFill))
                {
                    // The placeholder is a bar of fixed height centred within the thumbnail box.
                    var placeholder = Ruler.TemplateCardPlaceholderHeight;
                    graphics.FillRectangle(fill,
                        new Rectangle(thumb.X, thumb.Y + (thumb.Height - placeholder) / 2, thumb.Width, placeholder));
                }
            }

            var textX = thumb.Right + Ruler.TemplateCardGutter;
            var textWidth = row.Right - textX - Ruler.TemplateCardPadding;
            // A card too narrow for text draws only its background and thumbnail.
            if (textWidth <= 0) return;

            using (var brush = new SolidBrush(selected ? theme.ListSelectionInk
                                                       : theme.Ink))
            {
                var lineFont = theme.FontPrimary;
                var smallFont = theme.FontSmall;
                var makeDefaultText = m_vm?.Legacy.TemplateMakeDefaultText ?? string.Empty;

                // The selected, not yet preferred card shows the make-default
                // button below its name; the preferred card shows the default
                // mark there instead.
                var hasButton = selected && !file.IsPreferred
                    && !string.IsNullOrEmpty(makeDefaultText);
                var lineHeight = Ruler.MeasureHeight(lineFont, null);
                var lines = WrapName(lineFont, file.FileName, textWidth);
                var textHeight = lineHeight * lines.Length;
                // The line under the name is the button, the default mark, or nothing, and the gap
                // is added only when there is such a line.
                var subHeight = hasButton ? Ruler.TemplateCardButtonHeight
                : file.IsPreferred ? Ruler.MeasureHeight(smallFont, null)
                    : 0f;
                var gap = subHeight > 0f ? Ruler.TemplateCardSubGap
                : 0f;
                // The name, gap and sub-line together are centred vertically in the row.
                var y = row.Y + (row.Height - (textHeight + gap + subHeight)) / 2F;

                for (int i = 0; i < lines.Length; i++)
                {
                    graphics.DrawText(lineFont, brush,
                                      textX, y + i * lineHeight,
                                      lines[i]);
                }

                if (hasButton)
                {
                    var size = Ruler.MeasureSize(theme.FontMedium, makeDefaultText);
                    var buttonWidth = Math.Min(textWidth, size.Width + Ruler.TemplateCardButtonPadding * 2);
                    // The button top is rounded to a whole pixel after the name and gap, and the
                    // button is centred in the text column with its width capped to that column.
                    var ry = Convert.ToInt32(Math.Round(y + textHeight + gap));
                    m_btnDefault = new Rectangle(textX + (textWidth - buttonWidth) / 2, ry, buttonWidth, Ruler.TemplateCardButtonHeight);
                    Artist.DrawQuietButton(graphics, theme, m_btnDefault,
                        makeDefaultText,
                        selected ? theme.ListSelectionInk : theme.Ink,
                        m_btnHover);
                    // The button and the default mark never appear together, since hasButton
                    // requires the card not to be preferred.
                    return;
                }

                if (file.IsPreferred)
                {
                    var defaultText = m_vm?.Legacy.TemplateDefaultText ?? string.Empty;
                    graphics.DrawText(smallFont, brush,
                        textX, y + textHeight + gap,
                        Ruler.FitPath(smallFont, defaultText, textWidth, out _, out _));
                }
            }
        }

        /// <summary>
        /// Wraps the name onto up to two lines, the remainder joined onto
        /// the second, then fits each line to the column width.
        /// </summary>
        protected static string[] WrapName(Font font, string text, int width)
        {
            // Three wrapped lines 'a', 'b', 'c' become 'a' and 'b c'; each line then goes through
            // Ruler.FitPath at the column width.
            var lines = new List<string>(Ruler.WrapText(font, text, width));
            if (lines.Count > 2)
            {
                // Keep the remainder on the second line and cap the list
                // at two.
                lines[1] = string.Join(" ", lines.Skip(1));
                lines.RemoveRange(2, lines.Count - 2);
            }
            for (int i = 0; i < lines.Count; i++)
                lines[i] = Ruler.FitPath(font, lines[i], width, out _, out _);
            return lines.ToArray();
        }

        /// <summary>
        /// The preview image aspect-preserved and scaled DOWN to fit the
        /// thumbnail box, centred; never scaled up.
        /// </summary>
        protected static RectangleF FitDown(Image image, Rectangle box)
        {
            // The scale factor is capped at 1: a 200 by 100 image in an 80 by 60 box scales by 0.4
            // to 80 by 40 and is offset 10 down; a smaller image keeps its size and is centred.
            var f = Math.Min(1f, Math.Min(box.Width / (float)image.Width, box.Height / (float)image.Height));
            var w = image.Width * f;
            var h = image.Height * f;

            return new RectangleF(box.X + (box.Width - w) / 2f,
                                  box.Y + (box.Height - h) / 2f,
                                  w,
                                  h);
        }

        protected void LayoutRegions()
        {
            // Without a size both boxes are empty, so HitTest and OnPaint find no cards.
            if (Width <= 0 || Height <= 0)
            {
                m_headerBox = Rectangle.Empty;
                m_fileBox = Rectangle.Empty;
                return;
            }

            // The top header spans the full width and the card box is everything below it; the
            // mid-list header lies inside the card box through RowTop.
            m_headerBox = new Rectangle(0, 0, Width, Ruler.TemplateCardHeaderHeight);
            var cards = m_headerBox.Bottom;
            m_fileBox = new Rectangle(0, cards, Width, Math.Max(0, Height - cards));
        }

        #endregion Events
    }
}
