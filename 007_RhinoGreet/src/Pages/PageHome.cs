/*
 * Builds the greeting window's home page. It has a navbar of four tabs and a close mark, drawn
 * directly on the page. Below sit a left column that swaps between template, recents, license and
 * splash panels, and a right column with news or card content, account text, avatar and logo, or
 * template cards on macOS. The constructor builds the control tree and binds it to the model in
 * the data context, so changes to Page, Mode or IsAboutGreet rerun the local UpdateLayout.
 * OnSizeChanged computes the tab and close rectangles; OnMouseMove turns them into hover flags,
 * which OnMouseUp acts on and OnPaint uses to draw the navbar.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoGreet.Controls;
using RhinoGreet.Layers;
using System;
using System.Linq;
using System.Linq.Expressions;

namespace RhinoGreet.Pages
{
  class PageHome : Page
  {
    /// <summary>
    /// Tab rectangles laid out by OnSizeChanged; m_closeHitRect is the wider click target around
    /// the drawn close mark m_closeRect.
    /// </summary>
    protected Rectangle m_tab1, m_tab2, m_tab3, m_tab4, m_closeRect, m_closeHitRect;
    /// <summary>
    /// Set by OnMouseMove, cleared by OnMouseLeave, and read by OnMouseDown, OnMouseUp and OnPaint.
    /// </summary>
    protected bool m_tab1Hover, m_tab2Hover, m_tab3Hover, m_tab4Hover, m_clsHover;


    public PageHome()
    {
      // Empty until the first OnSizeChanged with a positive size, so no point hits a tab before
      // then.
      m_tab1 = m_tab2 = m_tab3 = m_tab4 = m_closeRect = m_closeHitRect = Rectangle.Empty;


      PanelTemplates templates = new PanelTemplates();
      PanelSplash splash = new PanelSplash();
      // Template cards exist only on macOS; elsewhere this is null, and cardsPanel and
      // UpdateLayout test for that null.
      PanelTemplateCards cards = !Rhino.Runtime.HostUtils.RunningOnOSX ? null : new PanelTemplateCards();
      PanelRecents recents = new PanelRecents();
      PanelLicense license = new PanelLicense();
      PanelPrompt prompt = new PanelPrompt();
      PanelNewsTips news = new PanelNewsTips();
      PanelCard card = new PanelCard();

      // Left-column host whose content UpdateLayout replaces with templates, recents or license.
      Panel panel = NewPanel(Ruler.GetToolPadding(), templates);
      ProgressBar pbarl = new ProgressBar() { Indeterminate = true, Height = Ruler.ProgressHeight };
      // The host panel takes the spare height; the prompt and progress rows below keep fixed
      // heights.
      TableLayout leftStack = new TableLayout()
      {
        Padding = Padding.Empty,
        Spacing = Size.Empty,
        Width = Ruler.PrimaryPanelWidth,
        Rows =
        {
          new TableRow() { ScaleHeight = true, Cells = { panel } },
          NewPanel(Ruler.GetPromptPadding(), Ruler.PromptHeight, prompt),
          NewPanel(Ruler.GetProgPadding(), Ruler.ProgressHeight, pbarl)
        }
      };
      ProgressBar pbarw = new ProgressBar() { Indeterminate = true, Height = Ruler.ProgressHeight };
      // Splash layout used when UpdateLayout decides the page is in welcome mode; it has no prompt
      // row.
      TableLayout leftWelcome = new TableLayout()
      {
        Padding = Padding.Empty,
        Spacing = Size.Empty,
        Width = Ruler.PrimaryPanelWidth,
        Rows =
        {
          new TableRow() { ScaleHeight = true, Cells = { NewPanel(Ruler.GetToolPadding(), splash) } },
          NewPanel(Ruler.GetProgPadding(), Ruler.ProgressHeight, pbarw)
        }
      };

      // Starting content chosen by platform only; UpdateLayout replaces it once the bindings fire.
      Panel left = new Panel()
      {
        Width = Ruler.PrimaryPanelWidth,
        Content = Rhino.Runtime.HostUtils.RunningOnOSX ? leftWelcome : leftStack
      };

      // Content switched between news and card by the marcomContent binding below.
      Panel marcom = NewPanel(Ruler.GetMarcomPadding(), card);

      Drawable avatr = new Drawable() { Height = Ruler.AvatarSize, Width = Ruler.AvatarSize };
      TextArea accnt = TextBlocks.NewTextBlock();
      accnt.Height = Ruler.AvatarSize;
      Drawable rhino = new Drawable();
      TableLayout account = new TableLayout()
      {
        Padding = Ruler.GetAccountPadding(),
        Rows =
        {
          new TableRow() {
            Cells = {
              avatr,
              new TableCell() { ScaleWidth = true, Control = accnt }
              }
            },
        }
      };
      // The empty scaling row between marcom and account pushes the account block and logo to the
      // bottom.
      TableLayout rghtStack = new TableLayout()
      {
        Padding = Padding.Empty,
        Spacing = Size.Empty,
        Rows =
        {
          marcom,
          new TableRow() { ScaleHeight = true },
          account,
          NewPanel(Ruler.GetRhinoPadding(), Ruler.RhinoHeight, rhino),
        },
      };

      // Cards sit in a borderless scrollable that stretches them to its fixed width.
      Panel cardsPanel = (cards == null) ? null
        : NewPanel(Ruler.GetTemplateCardsPadding(), new Scrollable()
        {
          Border = BorderType.None,
          ExpandContentWidth = true,
          Width = Ruler.MarcomCardWidth,
          Content = cards,
        });

      // The cast gives the ?? operands a common type; on macOS the cards show first, otherwise
      // rghtStack.
      Panel rght = new Panel()
      {
        Content = (Control)cardsPanel ?? rghtStack
      };



      // Shared by the closures below; SetAccountTextColor reads it to pick the hover colour.
      bool hovering = false;
      accnt.TextChanged += (s, e) => UpdateAccountSize();

      // Once the user clicks the account text or selects any of it, masking stays false, and
      // entering or leaving no longer toggles IsMaskingProductInfo.
      bool masking = true;
      accnt.MouseDown += (s, e) => { masking = false; };
      accnt.SelectionChanged += (s, e) => { if (!string.IsNullOrEmpty(accnt.SelectedText)) masking = false; };

      // While masking, hovering shows the product info and leaving hides it again.
      accnt.MouseEnter += (s, e) =>
      {
        hovering = true;
        SetAccountTextColor();
        if (masking && TryGetModel(out var m))
          m.IsMaskingProductInfo = false;
      };
      accnt.MouseLeave += (s, e) =>
      {
        hovering = false;
        SetAccountTextColor();
        if (masking && TryGetModel(out var m))
          m.IsMaskingProductInfo = true;
      };
      // Draws the avatar fitted and centred in a square no wider than AvatarSize; a zero width, as
      // before layout, falls back to AvatarSize.
      avatr.Paint += (s, e) =>
      {
        if (!TryGetModel(out var h)) return;

        if (h.Avatar == null) return;

        var image = h.Avatar;
        var size = avatr.Size;
        float width = Math.Min(size.Width > 0 ? size.Width : Ruler.AvatarSize, Ruler.AvatarSize);
        var src = new RectangleF(0, 0, image.Width, image.Height);
        var dst = new RectangleF(0, 0, width, width);
        e.Graphics.DrawImage(image, Ruler.FitCenter(src, dst));
      };
      rhino.Paint += (s, e) =>
      {
        if (m_theme == null) return;

        var g = e.Graphics;
        var logoRect = new Rectangle(4, 4, Ruler.LogoTypeWidth, Ruler.LogoTypeHeight);
        Artist.DrawLogoTypeImage(g, m_theme, logoRect);

        TryGetModel(out var h);
        string copyright = h?.ProductCopyrightText ?? string.Empty;
        using (var brush = new SolidBrush(m_theme.AccountText))
        {
          float y = Ruler.MeasureSize(m_theme.FontSmall, copyright).Height;
          g.DrawText(m_theme.FontSmall, brush, 7, rhino.Height - y - 12, copyright);
        }
      };

      // A delegate binding with a null getter acts as a one-way sink; the avatar shows only when
      // IsLicensedByCloudZoo is true.
      var avatarVisible = Binding.Delegate<Drawable, bool>(null, (c, v) => c.Visible = v);
      avatr.BindDataContext(avatarVisible, Binding.Property((RhinoGreetModel m) => m.IsLicensedByCloudZoo), DualBindingMode.OneWay);
      // A new avatar only invalidates; the paint handler reads the image from the model.
      var avatarImage = Binding.Delegate<Drawable, Image>(null, (c, v) => c.Invalidate());
      avatr.BindDataContext(avatarImage, Binding.Property((RhinoGreetModel m) => m.Avatar), DualBindingMode.OneWay);

      // Both progress bars share one visibility sink bound to IsWorking.
      var progressVisible = Binding.Delegate<ProgressBar, bool>(null, (c, v) => c.Visible = v);
      var working = Binding.Property((RhinoGreetModel m) => m.IsWorking);
      pbarl.BindDataContext(progressVisible, working, DualBindingMode.OneWay);
      pbarw.BindDataContext(progressVisible, working, DualBindingMode.OneWay);


      // The sink ignores its value. Page, Mode and IsAboutGreet are each converted to int so that
      // one binding type can rerun UpdateLayout for all three.
      var layout = Binding.Delegate<PageHome, int>(null, (h, v) => UpdateLayout());
      var page = Binding.Property((RhinoGreetModel m) => m.Page).Convert<int>(c => (int)c, c => (GreetPage)c);
      var mode = Binding.Property((RhinoGreetModel m) => m.Mode).Convert<int>(c => (int)c, c => (UtilityMode)c);
      var isAbout = Binding.Property((RhinoGreetModel m) => m.IsAboutGreet).Convert<int>(c => c ? 1 : 0, c => c != 0);
      this.BindDataContext(layout, page, DualBindingMode.OneWay);
      this.BindDataContext(layout, mode, DualBindingMode.OneWay);
      this.BindDataContext(layout, isAbout, DualBindingMode.OneWay);


      // ShowNewsTips true shows news; false shows card.
      var marcomContent = Binding.Delegate<PageHome, bool>(null, (h, v) => { marcom.Content = v ? (Control)news : card; });
      this.BindDataContext(marcomContent, Binding.Property((RhinoGreetModel m) => m.Legacy.ShowNewsTips), DualBindingMode.OneWay);

      // On a theme change, applies the small font, then recolours and resizes the account text; a
      // null theme is ignored.
      var themeChanged = Binding.Delegate<PageHome, Layers.Theme>(null, (h, t) =>
      {
        if (t == null) return;
        accnt.Font = t.FontSmall;
        SetAccountTextColor();
        UpdateAccountSize();
      });
      this.Bind(themeChanged, Binding.Property(this, (PageHome h) => h.Theme), DualBindingMode.OneWay);
      // Text changes from this binding fire TextChanged, which reruns UpdateAccountSize.
      accnt.TextBinding.BindDataContext((RhinoGreetModel m) => m.Legacy.ProductInfoText, DualBindingMode.OneWay);


      // Each child panel follows this page's Theme; cards exists only on macOS, hence the
      // null-conditional.
      prompt.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      templates.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      splash.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      cards?.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      recents.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      license.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      card.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);
      news.ThemeBinding.Bind(this, c => c.Theme, DualBindingMode.OneWay);


      // OnMouseMove clears this over a tab or the close area, so the window can be dragged only
      // from elsewhere.
      CanMoveWindow = true;
      Content = new TableLayout()
      {
        Padding = Padding.Empty,
        Spacing = Size.Empty,
        Rows = { new TableRow() { ScaleHeight= true, Cells={ left, rght } } }
      };

      // Height is ceil((lines + 1) * lineHeight), but never below AvatarSize. Example: "a\r\nb"
      // becomes "a\nb", which is 2 lines; with lineHeight 13, that gives ceil(39) = 39. Height is
      // set only when it differs.
      void UpdateAccountSize()
      {
        if (Theme == null) return;

        int lines = accnt.Text.Replace("\r", string.Empty).Split('\n').Length;
        float lineHeight = Ruler.MeasureHeight(Theme.FontSmall, null);
        int height = Convert.ToInt32(Math.Ceiling((lines + 1) * lineHeight));
        height = Math.Max(Ruler.AvatarSize, height);
        if (accnt.Height != height)
          accnt.Height = height;
      }

      // Uses Ink while hovering and AccountText otherwise; does nothing until a theme exists.
      void SetAccountTextColor()
      {
        if (Theme != null)
          accnt.TextColor = hovering ? Theme.Ink : Theme.AccountText;
      }

      // about means about-greet on Utility/ChooseTemplate; welcome is that or macOS on
      // Utility/ChooseTemplate. The right column shows cards only when welcome, not about, and
      // cards exist. The account row hides in about mode. A page other than Utility or About
      // leaves the host content unchanged, and with no model it only repaints.
      void UpdateLayout()
      {
        if (TryGetModel(out var m))
        {
          bool about = m.IsAboutGreet && m.Page == GreetPage.Utility && m.Mode == UtilityMode.ChooseTemplate;
          bool welcome = about || Rhino.Runtime.HostUtils.RunningOnOSX && m.Page == GreetPage.Utility && m.Mode == UtilityMode.ChooseTemplate;

          if (m.Page == GreetPage.Utility)
          {
            if (m.Mode == UtilityMode.ChooseRecents)
              panel.Content = recents;
            else
              panel.Content = templates;
          }
          else if (m.Page == GreetPage.About)
          {
            panel.Content = license;
          }

          left.Content = welcome ? leftWelcome : leftStack;
          rght.Content = (!welcome || about || cardsPanel == null) ? rghtStack : (Control)cardsPanel;
          account.Visible = !about;
        }
        Invalidate();
      }
    }
    /// <summary>
    /// Zero sizes are skipped, so the rectangles keep their last valid layout. Tabs run left to
    /// right from x=0, and the third uses the small width: widths 100, 100, 60, 100 give lefts 0,
    /// 100, 200, 260. The close hit area spans the navbar height at the right edge and is close
    /// size plus twice the offset wide.
    /// </summary>
    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      if (Size.Width <= 0 || Size.Height <= 0) return;

      int cx = 0;
      MeasureTab(ref cx, out m_tab1);
      MeasureTab(ref cx, out m_tab2);
      MeasureTab(ref cx, out m_tab3, true);
      MeasureTab(ref cx, out m_tab4);

      int closeX = Size.Width - Ruler.FormCloseOffsetX - Ruler.FormCloseSize;
      int closeY = Ruler.FormCloseOffsetY;

      int hitSize = Ruler.FormCloseSize + Ruler.FormCloseOffsetX * 2;
      int hitX = Size.Width - hitSize;
      m_closeHitRect = new Rectangle(hitX, 0, hitSize, Ruler.NavbarHeight);
      m_closeRect = new Rectangle(closeX, closeY, Ruler.FormCloseSize, Ruler.FormCloseSize);

      // The close rectangle may have moved, so its hover flag is reset until the next mouse move.
      m_clsHover = false;
    }
    /// <summary>
    /// Moves with a button held are ignored, so hover flags stay frozen during a drag; points with
    /// a zero or negative coordinate are ignored too.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      if (e.Buttons != MouseButtons.None) return;
      if (!(e.Location.X > 0 && e.Location.Y > 0)) return;

      Point pt = (Point)e.Location;
      m_tab1Hover = m_tab1.Contains(pt);
      m_tab2Hover = m_tab2.Contains(pt);
      m_tab3Hover = m_tab3.Contains(pt);
      m_tab4Hover = m_tab4.Contains(pt);
      m_clsHover = m_closeHitRect.Contains(pt);

      bool canMove = !(m_tab1Hover || m_tab2Hover || m_tab3Hover || m_tab4Hover || m_clsHover);
      CanMoveWindow = canMove;
      Invalidate();
    }
    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);

      m_tab1Hover = m_tab2Hover = m_tab3Hover = m_tab4Hover = m_clsHover = false;
      CanMoveWindow = true;
      Invalidate();
    }
    /// <summary>
    /// Presses over a tab or the close area are marked handled; the action itself runs in OnMouseUp
    /// from the same hover flags.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      if (m_tab1Hover || m_tab2Hover || m_tab3Hover || m_tab4Hover || m_clsHover)
      {
        e.Handled = true;
      }
    }
    /// <summary>
    /// Primary button only, and the first true flag wins. The third tab opens a file prompt with
    /// the owning RhinoGreet as parent instead of changing the page.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);

      if (TryGetModel(out var m) && MouseButtons.Primary == e.Buttons)
      {
        if (m_tab1Hover) { m.Page = GreetPage.Utility; m.Mode = UtilityMode.ChooseTemplate; }
        else if (m_tab2Hover) { m.Page = GreetPage.Utility; m.Mode = UtilityMode.ChooseRecents; }
        else if (m_tab3Hover) { m.PromptOpenFile(FindParent<RhinoGreet>()); }
        else if (m_tab4Hover) { m.Page = GreetPage.About; }
        else if (m_clsHover) { m.CloseGreeting(); }
      }
    }
    /// <summary>
    /// Skips painting until both a theme and a model exist.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      if (m_theme == null) return;
      if (!TryGetModel(out var m)) return;

      var g = e.Graphics;
      Rectangle clip = (Rectangle)e.ClipRectangle;

      // The active tab is tab1 for ChooseTemplate or any unlisted mode, tab2 for recents, tab4 on
      // About, otherwise empty; the third tab is never active.
      Rectangle active = Rectangle.Empty;
      if (m.Page == GreetPage.Utility)
      {
        switch (m.Mode)
        {
          case UtilityMode.ChooseTemplate:
          default:
            active = m_tab1;
            break;
          case UtilityMode.ChooseRecents:
            active = m_tab2;
            break;
        }
      }
      else if (m.Page == GreetPage.About) { active = m_tab4; }

      Rectangle hover = Rectangle.Empty;
      if (m_tab1Hover) hover = m_tab1;
      else if (m_tab2Hover) hover = m_tab2;
      else if (m_tab3Hover) hover = m_tab3;
      else if (m_tab4Hover) hover = m_tab4;

      // The primary panel fill starts below the navbar and spans PrimaryPanelWidth; the active tab
      // uses the same brush, so it joins that panel.
      int x1 = 0, y1 = Ruler.NavbarHeight;
      int x2 = Ruler.PrimaryPanelWidth, y2 = Height;
      int w = Ruler.PrimaryPanelWidth, h = Height;

      using (var back = new Eto.Drawing.SolidBrush(m_theme.Paper))
      using (var baak = new Eto.Drawing.SolidBrush(m_theme.NavBarHover))
      using (var primary = new Eto.Drawing.SolidBrush(m_theme.PrimaryPanelPaper))
      using (var border = new Pen(m_theme.Border, 1))
      {
        g.FillRectangle(back, clip);
        g.FillRectangle(baak, hover);
        g.FillRectangle(primary, active);
        g.FillRectangle(primary, x1, y1, w, h);

        // The navbar's bottom border skips the active tab, with vertical edges at its sides. The
        // left segment is skipped when the tab starts at x=0; an empty active rectangle puts both
        // edges at 0.
        if (active.Left > 0)
        {
          g.DrawLine(border, x1, y1, active.Left, y1);
          g.DrawLine(border, active.Left, 0, active.Left, y1);
        }

        g.DrawLine(border, active.Right, y1, x2, y1);
        g.DrawLine(border, active.Right, 0, active.Right, y1);

        g.DrawLine(border, x2, y1, x2, y2);

        var font = m_theme.FontPrimary;
        using var textBrush = new SolidBrush(m_theme.Ink);
        // controlCenterX holds the value Ruler.CenterTextY returns for the navbar height and is
        // passed to DrawTab as each label's y.
        float controlCenterX = Ruler.CenterTextY(font, Ruler.NavbarHeight, out float _);
        // The first tab's label switches between the about text and the new text.
        DrawTab(g, font, textBrush, m.IsAboutGreet ? m.Legacy.NavBarAboutText : m.Legacy.NavBarNewText, controlCenterX, m_tab1);
        DrawTab(g, font, textBrush, m.Legacy.NavBarRecentText, controlCenterX, m_tab2);
        DrawTab(g, font, textBrush, m.Legacy.NavBarOpenText, controlCenterX, m_tab3);
        DrawTab(g, font, textBrush, m.Legacy.NavBarLicenseText, controlCenterX, m_tab4);

        // The close mark is an X across m_closeRect, drawn in the hover colour while m_clsHover is
        // set.
        if (m.CanCloseGreet)
        {
          using var x = new Pen(m_clsHover ? m_theme.FormCloseHover : m_theme.FormClose, Ruler.FormCloseThick);
          g.DrawLine(x, m_closeRect.TopLeft, m_closeRect.BottomRight);
          g.DrawLine(x, m_closeRect.TopRight, m_closeRect.BottomLeft);
        }

        // A one-pixel frame inset by one, so the right and bottom edges fall inside the control.
        using var frame = new Pen(new SolidBrush(m_theme.FormBorder), 1);
        g.DrawRectangle(frame, 0, 0, Width - 1, Height - 1);
      }
    }
    /// <summary>
    /// Places a tab at cx with the navbar's height, then advances cx by its width for the next
    /// call.
    /// </summary>
    private static void MeasureTab(ref int cx, out Rectangle bounds, bool small = false)
    {
      int tabWidth = small
        ? Ruler.NavbarTabWidthSmall
        : Ruler.NavbarTabWidth;
      bounds = new Rectangle(cx, 0, tabWidth, Ruler.NavbarHeight);
      cx += tabWidth;
    }
    /// <summary>
    /// Centres the title horizontally in bounds using Ruler.CenterTextX; y is given by the caller.
    /// </summary>
    private static void DrawTab(Graphics graphics, Font font, Brush brush, string title, float y, Rectangle bounds)
    {
      float textCenterX = Ruler.CenterTextX(font, bounds.Width, title, out float _);
      float x = bounds.X + textCenterX;
      graphics.DrawText(font, brush, x, y, title);
    }
  }
}
