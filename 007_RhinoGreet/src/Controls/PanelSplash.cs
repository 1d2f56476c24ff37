/*
 * Draws the splash card and turns clicks on its painted buttons into view-model actions.
 * Data-context bindings repaint the card when the status, busy or about flags change, and the two
 * text areas in the pixel layout follow the version and account strings, re-laying out whenever
 * their text changes. TryGetBands computes the logotype, logo and button-row geometry from the
 * current size. LayoutText positions the text beside the logo, and OnPaint draws the images and
 * buttons and records each button rectangle. The mouse handlers then hit-test against the
 * rectangles recorded by the last paint, so a button becomes clickable only once it has been
 * drawn.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using RhinoGreet.Layers;

namespace RhinoGreet.Controls
{
    /// <summary>
    /// Splash card: version and account text beside the logo, bound to the
    /// view model, with push buttons to create a new model or open another
    /// file, or a single "More info" button in the about state. OnPaint lays
    /// out the button rectangles; hit-testing happens in OnMouseUp against
    /// them.
    /// </summary>
    internal class PanelSplash : BaseDrawable
    {
        /// <summary>
        /// Which painted button a point falls on; None covers both empty space and a card with no
        /// buttons laid out.
        /// </summary>
        protected enum Hit
        {
            None,
            NewModel,
            OpenOther,
            MoreInfo,
        }

        /// <summary>
        /// Button under the pointer, set by OnMouseMove and cleared by OnMouseLeave; OnPaint reads
        /// it to draw the hover state and OnMouseDown to decide whether to swallow a press.
        /// </summary>
        protected Hit m_hover;
        /// <summary>
        /// Hosts both text areas; they are added at 0,0 and moved into place by Place, called from
        /// LayoutText.
        /// </summary>
        protected readonly PixelLayout m_layout = new PixelLayout { BackgroundColor = Colors.Transparent };
        protected readonly TextArea m_version = TextBlocks.NewTextBlock();
        protected readonly TextArea m_accnt = TextBlocks.NewTextBlock();
        /// <summary>
        /// Button rectangles from the last paint, reset to empty at the start of each OnPaint; an
        /// empty rectangle contains no point, so HitTest ignores buttons that were not drawn.
        /// </summary>
        protected Rectangle m_btnNew = Rectangle.Empty;
        protected Rectangle m_btnOpen = Rectangle.Empty;
        protected Rectangle m_btnInfo = Rectangle.Empty;

        public PanelSplash()
        {
            // The bound value itself is not used; each StatusMessage change only triggers a
            // repaint, and OnPaint reads the new value from the view model.
            var invalidateText = Binding.Delegate<PanelSplash, string>(null, (_, _) => Invalidate());
            this.BindDataContext(
                invalidateText,
                Binding.Property((RhinoGreetModel m) => m.StatusMessage),
                DualBindingMode.OneWay);

            // One delegate binding is shared by both boolean properties, since a change to either
            // needs only a repaint.
            var invalidateFlag = Binding.Delegate<PanelSplash, bool>(null, (_, _) => Invalidate());
            this.BindDataContext(
                invalidateFlag,
                Binding.Property((RhinoGreetModel m) => m.IsWorking),
                DualBindingMode.OneWay);

            this.BindDataContext(
                invalidateFlag,
                Binding.Property((RhinoGreetModel m) => m.IsAboutGreet),
                DualBindingMode.OneWay);

            // The text areas size to their wrapped line counts so
            // LayoutText can centre the block beside the logo.
            m_version.TextBinding.BindDataContext<RhinoGreetModel>((m) => m.Legacy.SplashVersionText, DualBindingMode.OneWay);
            m_accnt.TextBinding.BindDataContext<RhinoGreetModel>((m) => m.Legacy.SplashAccountText, DualBindingMode.OneWay);
            // Wrapped line counts depend on the text, so every text change re-runs the layout.
            m_version.TextChanged += (s, e) => LayoutText();
            m_accnt.TextChanged += (s, e) => LayoutText();

            m_layout.Add(m_version, 0, 0);
            m_layout.Add(m_accnt, 0, 0);

            Content = m_layout;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // A new size changes how many lines the text wraps to and where the logo and buttons
            // sit, so the text is laid out again and the card repainted.
            LayoutText();
            Invalidate();
        }

        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            // Without a theme there are no fonts or colours to apply, so nothing is styled.
            if (m_theme == null) return;

            m_version.Font = m_theme.FontLarge;
            m_version.TextColor = m_theme.Ink;
            m_accnt.Font = m_theme.FontPrimary;
            m_accnt.TextColor = m_theme.Ink;

            // Fonts decide line heights and wrapping, so the text is laid out again after they
            // change.
            LayoutText();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Only trust locations that lie inside the card.
            if (e.Location.X <= 0f || e.Location.Y <= 0f) return;

            // Cursor and repaint are updated only when the hovered button changes, so moving
            // within one button does no work.
            var hit = HitTest((Point)e.Location);
            if (hit != m_hover)
            {
                m_hover = hit;
                Cursor = hit == Hit.None ? Cursors.Default : Cursors.Pointer;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // Clears the hover so a button is not left drawn highlighted after the pointer leaves
            // the card.
            if (m_hover != Hit.None)
            {
                m_hover = Hit.None;
                Cursor = Cursors.Default;
                Invalidate();
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Swallow presses on the buttons.
            if (m_hover != Hit.None)
            {
                e.Handled = true;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Only a primary-button release acts, and the button is found afresh from the release
            // point rather than from m_hover, so pressing on one button and releasing on another
            // fires the second.
            if (MouseButtons.Primary != e.Buttons) return;
            if (!TryGetModel(out var vm)) return;

            switch (HitTest((Point)e.Location))
            {
                case Hit.NewModel:
                    vm.OpenSelectedTemplate();
                    break;
                case Hit.OpenOther:
                    // The enclosing RhinoGreet control is passed to the view model along with the
                    // request.
                    vm.PromptOpenFile(FindParent<RhinoGreet>());
                    break;
                case Hit.MoreInfo:
                    SystemInfoDialog.Open(vm, FindParent<RhinoGreet>());
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Cleared before any early return so that, when theme, geometry or model is
            // unavailable, no rectangle from an earlier paint stays clickable.
            m_btnNew = Rectangle.Empty;
            m_btnOpen = Rectangle.Empty;
            m_btnInfo = Rectangle.Empty;

            if (m_theme == null) return;
            if (!TryGetBands(out var type, out var logo, out var by)) return;
            if (!TryGetModel(out var vm)) return;

            var graphics = e.Graphics;
            var margin = Ruler.SplashMargin;

            Artist.DrawLogoTypeImage(graphics, m_theme, type);
            Artist.DrawReleaseLogoImage(graphics, m_theme, logo);

            var button = Ruler.SplashButtonHeight;
            // In the about state only the More info button is drawn, centred horizontally but
            // never left of the left margin; a Width of 400 and a 120-wide button give x = 140.
            if (vm.IsAboutGreet)
            {
                var infoWidth = MeasureButtonWidth(m_theme, vm.Legacy.ButtonMoreInfoText);
                m_btnInfo = new Rectangle(
                    Math.Max(margin.Left, (Width - infoWidth) / 2),
                    by,
                    infoWidth,
                    button);

                Artist.DrawPushButton(graphics, m_theme, m_btnInfo,
                    vm.Legacy.ButtonMoreInfoText,
                    m_hover == Hit.MoreInfo);
            }
            else
            {
                // Both buttons share the width of the wider label so they match; the second starts
                // one spacing to the right of the first.
                var buttonWidth = MeasureButtonWidth(m_theme,
                    vm.Legacy.ButtonNewModelText, vm.Legacy.ButtonOpenOtherText);
                m_btnNew = new Rectangle(margin.Left, by, buttonWidth, button);
                m_btnOpen = new Rectangle(
                    m_btnNew.Right + Ruler.SplashButtonSpacing,
                    by,
                    buttonWidth,
                    button);

                Artist.DrawPushButton(graphics, m_theme, m_btnNew,
                    vm.Legacy.ButtonNewModelText,
                    m_hover == Hit.NewModel);

                Artist.DrawPushButton(graphics, m_theme, m_btnOpen,
                    vm.Legacy.ButtonOpenOtherText,
                    m_hover == Hit.OpenOther);
            }

            var message = vm.StatusMessage;
            // The status line is drawn only while working with a non-empty message; its top sits
            // one line height plus 6 above the top of the button row.
            if (vm.IsWorking && !string.IsNullOrEmpty(message))
            {
                // Busy/status line sits just above the button row
                var font = m_theme.FontPrimary;
                using (var brush = new SolidBrush(m_theme.InkGray))
                {
                    graphics.DrawText(font, brush,
                        margin.Left,
                        by - Ruler.MeasureHeight(font, null) - 6f,
                        message);
                }
            }
        }

        /// <summary>
        /// Positions the version and account lines to the right of the
        /// logo: each text area is sized to its wrapped line count and the
        /// block is centred vertically on the logo.
        /// </summary>
        protected void LayoutText()
        {
            // Without a theme or valid bands nothing is placed; OnThemeChanged and OnSizeChanged
            // call back here once both exist.
            if (m_theme == null ||
                !TryGetBands(out _, out var logo, out _)) return;

            var x = logo.Right + Ruler.SplashHeadGutter;
            // The text column runs from the logo's right edge plus the gutter to the right margin;
            // when no width is left, both text areas are hidden.
            var width = Width - x - Ruler.SplashMargin.Right;

            m_version.Visible = width > 0;
            m_accnt.Visible = width > 0;
            if (width <= 0) return;

            var versionHeight = Ruler.MeasureHeight(m_theme.FontLarge, null);
            var accntHeight = Ruler.MeasureHeight(m_theme.FontPrimary, null);
            var versionLines = CountLines(m_theme.FontLarge, m_version.Text, width);
            var accntLines = CountLines(m_theme.FontPrimary, m_accnt.Text, width);
            // Each area gets one line more than it wraps to, rounded up to whole pixels: two lines
            // at a 20.5 line height give ceil(3 × 20.5) = 62.
            var textHeight = Convert.ToInt32(Math.Ceiling((versionLines + 1) * versionHeight));
            var accntTextHeight = Convert.ToInt32(Math.Ceiling((accntLines + 1) * accntHeight));
            var bodyHeight = textHeight + Ruler.SplashSectionSpacing + accntTextHeight;
            // The block is centred on the logo but never starts above its top; a block taller than
            // the logo extends below it.
            var bodyTop = logo.Y + Math.Max(0, (logo.Height - bodyHeight) / 2);

            Place(m_version, x, bodyTop, width, textHeight);
            Place(m_accnt, x, bodyTop + textHeight + Ruler.SplashSectionSpacing, width, accntTextHeight);
        }

        protected void Place(TextArea text, int x, int y, int w, int h)
        {
            // Size is assigned only when it differs, so an unchanged layout does not resize the
            // text areas.
            if (text.Width != w || text.Height != h)
            {
                text.Size = new Size(w, h);
            }
            m_layout.Move(text, x, y);
        }

        /// <summary>
        /// Computes the card's bands from the current size: the logotype centred at the top, the
        /// logo at the left margin, and the button-row top (by) above the bottom margin. Returns
        /// false with empty outputs when the size or the area inside the margins is not positive.
        /// </summary>
        protected bool TryGetBands(out Rectangle type, out Rectangle logo, out int by)
        {
            type = Rectangle.Empty;
            logo = Rectangle.Empty;
            by = 0;

            var margin = Ruler.SplashMargin;
            var w = Width;
            var h = Height;
            if (w <= 0 || h <= 0 ||
                w - margin.Horizontal <= 0 ||
                h - margin.Vertical <= 0)
            {
                return false;
            }

            // The logotype is no wider than its nominal width or the inner width, and its height
            // keeps the nominal aspect; a nominal 400 by 100 squeezed to 300 wide becomes 75 high.
            var typeWidth = Math.Min(
                Ruler.SplashLogoTypeWidth,
                w - margin.Horizontal);
            var typeHeight = Convert.ToInt32(typeWidth * ((float)Ruler.SplashLogoTypeHeight / Ruler.SplashLogoTypeWidth));
            var typeTop = margin.Top;

            type = new Rectangle(
                (w - typeWidth) / 2,
                typeTop,
                typeWidth,
                typeHeight);

            by = h
                - margin.Bottom
                - Ruler.SplashButtonHeight;

            // The logo is centred in the vertical gap between the logotype
            // bottom and the button row while staying pinned to the left
            // margin.
            var gapTop = typeTop + typeHeight + Ruler.SplashSectionSpacing;
            var gapBottom = by - Ruler.SplashSectionSpacing;
            var logoHeight = Ruler.LogoHeight;
            // Math.Max pins the logo to gapTop when the gap is shorter than the logo, so the logo
            // then extends past gapBottom.
            var logoTop = gapTop + Math.Max(0, (gapBottom - gapTop - logoHeight) / 2);

            logo = new Rectangle(
                margin.Left,
                logoTop,
                Ruler.LogoWidth,
                logoHeight);

            return true;
        }

        protected Hit HitTest(Point pt)
        {
            // OnPaint fills either the info rectangle or the other two, so at most one test can
            // match in practice.
            if (m_btnNew.Contains(pt)) return Hit.NewModel;
            if (m_btnOpen.Contains(pt)) return Hit.OpenOther;
            if (m_btnInfo.Contains(pt)) return Hit.MoreInfo;
            return Hit.None;
        }

        protected static int MeasureButtonWidth(
            Layers.Theme theme,
            params string[] labels)
        {
            // Width is the larger of the nominal button width and each label's measured width plus
            // padding on both sides, so a long label widens the button.
            var width = Ruler.SplashButtonWidth;
            var pad = Ruler.SplashButtonPadding * 2;
            foreach (var label in labels)
            {
                width = Math.Max(width, Ruler.MeasureSize(theme.FontPrimary, label).Width + pad);
            }
            return width;
        }

        // Number of wrapped lines at the given width, at least one.
        protected static int CountLines(Font font, string text, int width)
        {
            // Empty text or no width still counts as one line, so each text area keeps at least
            // one line of height.
            if (string.IsNullOrEmpty(text) || width <= 0) return 1;

            int count = 0;
            // Carriage returns are stripped before wrapping, leaving only the line feeds of a CRLF
            // text.
            foreach (var _ in Ruler.WrapText(font, text.Replace("\r", string.Empty), width))
            {
                count++;
            }
            return Math.Max(1, count);
        }
    }
}
