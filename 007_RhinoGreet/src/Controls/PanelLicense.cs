/*
 * Paints the license status panel: a badge in the left column, then a text column holding a title,
 * wrapped subtitle, up to three action buttons, trademark text and an open-source link underlined
 * on hover. Each paint records the rectangles of what it drew, and HitTest checks mouse points
 * against them, so hover, cursor and clicks use the layout from the latest paint. The
 * LicenseStatus property is bound to the model's Legacy.LicenseStatus and its setter repaints,
 * while OnPaint reads the status from the model. A left-button release runs the model action for
 * the area under the pointer.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Eto.Drawing;
using Eto.Forms;
using RhinoGreet.Layers;

namespace RhinoGreet.Controls
{
  class PanelLicense : BaseDrawable
  {
    /// <summary>
    /// Each access builds a new binding that targets the LicenseStatus property by name.
    /// </summary>
    public BindableBinding<BaseDrawable, RhinoGreetModel.LegacyModel.LicenseInfo> LicenseStatusBinding => new BindableBinding<BaseDrawable, RhinoGreetModel.LegacyModel.LicenseInfo>(this, Binding.Property<RhinoGreetModel.LegacyModel.LicenseInfo>(nameof(LicenseStatus)));

    public RhinoGreetModel.LegacyModel.LicenseInfo LicenseStatus
    {
      get => m_stat;
      set
      {
        m_stat = value;
        OnPropertyChanged(nameof(LicenseStatus));
        Invalidate();
      }
    }

    public PanelLicense()
    {
      // Routing the model value through the LicenseStatus setter is what repaints the panel when
      // the status changes.
      this.LicenseStatusBinding.BindDataContext<RhinoGreetModel>((Expression<Func<RhinoGreetModel, RhinoGreetModel.LegacyModel.LicenseInfo>>)(m => m.Legacy.LicenseStatus));
    }

    protected RhinoGreetModel.LegacyModel.LicenseInfo m_stat;
    protected Hit m_hover;

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      // Points on or beyond the top or left edge are ignored and keep the current hover.
      if (e.Location.X <= 0 || e.Location.Y <= 0)
        return;

      var hover = HitTest((Point)e.Location);
      if (hover == m_hover)
        return;

      m_hover = hover;
      Cursor = hover == Hit.None ? Cursors.Default : Cursors.Pointer;
      Invalidate();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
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
      if (m_hover != Hit.None)
        e.Handled = true; // prevent drag-and-drop in title bar
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      // The target is tested at the release point rather than taken from m_hover, and only the
      // primary button acts.
      if (MouseButtons.Primary != e.Buttons || !TryGetModel(out var model))
        return;

      switch(HitTest((Point)e.Location))
      {
        case Hit.Buy: model.Legacy.OpenBuyUrl(); break;
        case Hit.Enter: model.Legacy.EnterLicense(); break;
        case Hit.Validate: model.Legacy.ValidateLicense(); break;
        case Hit.OpenSource: model.Legacy.OpenOpenSourceUrl(); break;
      }
    }

    protected Rectangle m_btnBuy = Rectangle.Empty;
    protected Rectangle m_btnEnter = Rectangle.Empty;
    protected Rectangle m_btnValidate = Rectangle.Empty;
    protected Rectangle m_btnLink = Rectangle.Empty;

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      // Hit areas are reset before any early return, so a button not drawn in this paint is left
      // with Rectangle.Empty rather than an earlier area.
      m_btnBuy = Rectangle.Empty;
      m_btnEnter = Rectangle.Empty;
      m_btnValidate = Rectangle.Empty;
      m_btnLink = Rectangle.Empty;

      if (m_theme == null || Width <= 0 || Height <= 0)
        return;

      if (!TryGetModel(out var vm))
        return;

      var g = e.Graphics;
      var stat = vm.Legacy.LicenseStatus;

      DrawBadge(g, m_theme, stat);

      // The text column starts past the badge column, and w is the width left before the right
      // margin, floored at zero by Math.Max. If x were 100 and the right margin 20, a 300-wide
      // panel gives 180, while a 110-wide one gives 0 and drawing stops.
      var x = Ruler.LicenseMargin.Left + Ruler.LicenseBadgeSize + Ruler.LicenseColumnSpacing;
      var w = Math.Max(x, Width - Ruler.LicenseMargin.Right) - x;
      if (w <= 0)
        return;

      var y = (float)Ruler.LicenseMargin.Top;

      using (var color = new SolidBrush(m_theme.GetExpireColor(stat.Severity)))
      {
        g.DrawText(m_theme.FontExtraLargeBold, color, x, y, stat.Title);
        y += Ruler.LicenseTitleHeight;

        // DrawText returns the y just below its last wrapped line, so each section stacks under
        // the previous one.
        y = DrawText(g, stat.Subtitle, m_theme.FontPrimaryBold, m_theme.Ink, x, y, w);
        y += Ruler.LicenseSectionSpacing;

        var h = Ruler.LicenseButtonHeight;
        // Buttons share one width, capped to the column width. Each drawn button pushes y below
        // it, and hidden ones take no space.
        var btn_w = Math.Min(Ruler.LicenseButtonWidth, w);
        if (stat.ShowBuyLicense)
        {
          m_btnBuy = new Rectangle(x, (int)y, btn_w, h);
          DrawButton(g, m_theme, m_btnBuy, vm.Legacy.ButtonBuyText, Artist.DrawLicenseHeart, true, m_hover == Hit.Buy);
          y = m_btnBuy.Bottom + Ruler.LicenseButtonSpacing;
        }

        if (stat.ShowEnterLicense)
        {
          m_btnEnter = new Rectangle(x, (int)y, btn_w, h);
          DrawButton(g, m_theme, m_btnEnter, vm.Legacy.ButtonEnterLicenseText, Artist.DrawLicenseKey, false, m_hover == Hit.Enter);
          y = m_btnEnter.Bottom + Ruler.LicenseButtonSpacing;
        }

        if (stat.ShowValidateNow)
        {
          m_btnValidate = new Rectangle(x, (int)y, btn_w, h);
          DrawButton(g, m_theme, m_btnValidate, vm.Legacy.ButtonValidateLicenseText, null, true, m_hover == Hit.Validate);
          y = m_btnValidate.Bottom + Ruler.LicenseButtonSpacing;
        }

        y += Ruler.LicenseSectionSpacing;
        y = DrawText(g, vm.Legacy.LicenseTrademarkText, m_theme.FontMedium, m_theme.InkGray, x, y, w);
        y += Ruler.LicenseLineSpacing;

        // The italic font is cached between paints and rebuilt only when the medium font instance
        // changes.
        var link_font = GetItalicFont(m_theme.FontMedium);
        var link_size = Ruler.MeasureSize(link_font, vm.Legacy.LicenseOpenSourceText);
        var link_color = m_hover == Hit.OpenSource ? m_theme.Ink : m_theme.InkGray;
        using (var brush = new SolidBrush(link_color))
        {
          g.DrawText(link_font, brush, x, y, vm.Legacy.LicenseOpenSourceText);
          if (m_hover == Hit.OpenSource)
          {
            using (var pen = new Pen(link_color, 1))
            {
              // The underline sits on the last pixel row of the measured text height.
              var yline = y + link_size.Height - 1;
              g.DrawLine(pen, x, yline, x + link_size.Width, yline);
            }
          }

          m_btnLink = new Rectangle(x, (int)y, link_size.Width, link_size.Height);
        }
      }
    }

    protected void OnLegacyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(RhinoGreetModel.LegacyModel.LicenseStatus))
        Invalidate();
    }

    protected Hit HitTest(Point pt)
    {
      // Areas are checked in a fixed order and the first match wins.
      if (m_btnBuy.Contains(pt))
        return Hit.Buy;

      if (m_btnEnter.Contains(pt))
        return Hit.Enter;

      if (m_btnValidate.Contains(pt))
        return Hit.Validate;

      if (m_btnLink.Contains(pt))
        return Hit.OpenSource;

      return Hit.None;
    }

    protected static float DrawText(Graphics g, string text, Font f, Color color, int x, float y, int width)
    {
      // With nothing to draw, y is returned unchanged.
      if (string.IsNullOrEmpty(text) || width <= 0)
        return y;

      var line_h = Ruler.MeasureHeight(f, null);
      using (var brush = new SolidBrush(color))
      {
        // Carriage returns are dropped before wrapping. Each line advances y by the font height
        // plus the line spacing.
        foreach (var line in Ruler.WrapText(f, text.Replace("\r", string.Empty), width))
        {
          g.DrawText(f, brush, x, y, line);
          y += line_h + Ruler.LicenseLineSpacing;
        }
        return y;
      }
    }

    protected static void DrawButton(Graphics graphics, Layers.Theme theme, Rectangle box, string text, Action<Graphics, Layers.Theme, Rectangle> drawImage, bool primary, bool hover)
    {
      // Primary buttons keep their fill on hover and get an outline in their ink color instead,
      // while other buttons change fill.
      var button = primary ? theme.LicenseButtonPrimary : (hover ? theme.LicenseButtonHover : theme.LicenseButton);
      var ink = primary ? theme.LicenseButtonPrimaryInk : theme.LicenseButtonInk;
      using (var brush = new SolidBrush(button))
      using (var pen = new Pen(primary ? theme.LicenseButtonPrimary : theme.LicenseButtonBorder))
      {
        graphics.FillRectangle(brush, box);
        // Width and height are reduced by one so the one-pixel outline stays within the box.
        graphics.DrawRectangle(pen, box.X, box.Y, box.Width - 1, box.Height - 1);
        if (primary && hover)
        {
          using (var pen2 = new Pen(theme.LicenseButtonPrimaryInk))
            graphics.DrawRectangle(pen2, box.X, box.Y, box.Width - 1, box.Height - 1);
        }

        var x = box.X + Ruler.LicenseButtonPadding;
        var iw = Ruler.LicenseButtonIconSize;
        var iy = box.Y + (box.Height - iw) / 2;
        var ih = Ruler.LicenseButtonIconSize;
        if (drawImage != null)
        {
          drawImage(graphics, theme, new Rectangle(x, iy, ih, ih));
        }
        // The icon slot is skipped even when there is no icon, so labels line up across buttons.
        x += iw + 8;

        var font = theme.FontPrimary;
        // Label lines split on newlines are centered vertically as a block. A 40-high box with two
        // 16-high lines starts the text 4 below its top.
        var lines = text.Replace("\r", string.Empty).Split('\n');
        var line_h = Ruler.MeasureHeight(font, null);
        var y = box.Y + (box.Height - line_h * lines.Length) / 2f;

        using (var brush2 = new SolidBrush(ink))
        {
          foreach (var line in lines)
          {
            graphics.DrawText(font, brush2, x, y, line);
            y += line_h;
          }
        }
      }
    }

    protected static void DrawBadge(Graphics graphics, Layers.Theme theme, RhinoGreetModel.LegacyModel.LicenseInfo stat)
    {
      var y = Ruler.LicenseMargin.Top;
      switch (stat.Badge)
      {
        case RhinoGreetModel.LegacyModel.LicenseBadge.Clock:
          {
            // The clock is right-aligned within the badge column, which is LicenseBadgeSize wide.
            var x = Ruler.LicenseMargin.Left + Ruler.LicenseBadgeSize - Ruler.LicenseClockSize;
            var w = Ruler.LicenseClockSize;
            var r = new Rectangle(x, y, w, w);
            Artist.DrawClock(graphics, theme, r, stat.Severity, stat.ClockPercent);
          }
          break;

        // Expired and Valid share one drawing that fills the whole badge square. Any other badge
        // value draws nothing.
        case RhinoGreetModel.LegacyModel.LicenseBadge.Expired:
        case RhinoGreetModel.LegacyModel.LicenseBadge.Valid:
          {
            var x = Ruler.LicenseMargin.Left;
            var w = Ruler.LicenseBadgeSize;
            var r = new Rectangle(x, y, w, w);
            Artist.DrawLicenseBadge(graphics, theme, r, stat.Badge == RhinoGreetModel.LegacyModel.LicenseBadge.Valid);
          }
          break;
      }
    }

    protected Font GetItalicFont(Font source)
    {
      // A new italic font is made when the source font instance differs or none exists yet.
      if (m_italicSource != source || m_italic == null)
      {
        m_italicSource = source;
        m_italic = new Font(source.Family, source.Size, FontStyle.Italic, FontDecoration.None);
      }
      return m_italic;
    }

    protected enum Hit
    {
      None,
      Buy,
      Enter,
      Validate,
      OpenSource,
    }

    protected Font m_italic;
    protected Font m_italicSource;
  }
}
