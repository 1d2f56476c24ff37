/*
 * Paints a fixed-size card image with a border and hosts a button centered near its bottom edge.
 * The model's Legacy.ShowCardLearnMore picks the mode. When true, the button is visible and
 * handles the click. Otherwise the whole card is the click target: it shows a pointer cursor,
 * switches to the hover image and draws the hover border. Mouse move and leave set m_hover, which
 * both OnPaint and OnMouseUp read.
 */
using System;
using System.Linq.Expressions;
using System.Runtime;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime;
using RhinoGreet;
using RhinoGreet.Layers;


namespace RhinoGreet.Controls
{
  /// <summary>
  /// Draws the marketing card and its learn-more button.
  /// </summary>
  class PanelCard : BaseDrawable
  {
    public PanelCard()
    {
      Height = Ruler.MarcomCardHeight;
      Width = Ruler.MarcomCardWidth;

      // Launch Button
      m_btn.TextBinding.BindDataContext<RhinoGreetModel>((Expression<Func<RhinoGreetModel, string>>) (m => m.Legacy.CardLearnMoreLabel));

      // The button's visibility follows ShowCardLearnMore. The getter delegate is null because the
      // value only flows from the model to the button.
      m_btn.BindDataContext(Binding.Delegate<Button, bool>(null, (_, visible) => m_btn.Visible = visible), Binding.Property((RhinoGreetModel m) => m.Legacy.ShowCardLearnMore));
      m_btn.Click += delegate
      {
        if (TryGetModel(out var model))
          model.Legacy.OpenMarcomLink();
      };

      // One delegate binding serves both image properties. Its setter ignores the value and only
      // repaints, since OnPaint reads the images from the model.
      var invalidate = Binding.Delegate<PanelCard, Image>(null, (_, __) => Invalidate());
      this.BindDataContext(invalidate, Binding.Property((RhinoGreetModel m) => m.Legacy.CardImage));
      this.BindDataContext(invalidate, Binding.Property((RhinoGreetModel m) => m.Legacy.CardHoverImage));

      m_layout.Add(m_btn, 0, 0);
      Content = m_layout;
    }

    private const bool DRAW_SIZE = false;

    protected bool m_hover;
    protected readonly PixelLayout m_layout = new PixelLayout { BackgroundColor = Colors.Transparent };
    protected readonly Button m_btn = new Button { Height = Ruler.MarcomButtonHeight, Width = Ruler.MarcomButtonWidth, UseMnemonic = false };

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      if (Size.Width <= 0 || Size.Height <= 0)
        return;

      // Centers the button horizontally and puts its bottom 17 pixels above the card's bottom
      // edge. For a 300-wide card and a 120-wide button, dx is 90.
      var barInset = 17;
      var dx = Convert.ToInt32((Size.Width - m_btn.Width) / 2f);
      m_layout.Move(m_btn, dx, Size.Height - barInset - Ruler.MarcomButtonHeight);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      m_hover = true;

      // The card itself is clickable only while the learn-more button is hidden. With no model,
      // the default cursor is kept.
      var clickable = TryGetModel(out var model) && !model.Legacy.ShowCardLearnMore;
      Cursor = clickable ? Cursors.Pointer : Cursors.Default;
      Invalidate();
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      base.OnMouseLeave(e);
      m_hover = false;
      Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      if (m_hover)
        e.Handled = true; // prevent drag-and-drop in title bar
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (!TryGetModel(out var model))
        return;

      // Matches the cursor rule in OnMouseMove: a release over the card opens the link only when
      // the card is shown and the button is not taking that role.
      if (model.Legacy.ShowCard && !model.Legacy.ShowCardLearnMore && m_hover)
      {
        model.Legacy.OpenMarcomLink();
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);
      if (m_theme == null || !TryGetModel(out var model))
        return;
      var graphics = e.Graphics;
      var w = Size.Width;
      var h = Size.Height;

      var border = new SolidBrush(m_theme.Border);
      try
      {
        var noLogo = model.Legacy.ShowCardLearnMore;
        // The hover image is used only while hovering a clickable card. It falls back to the
        // normal image when no hover image is set.
        var image = m_hover && !noLogo
          ? (model.Legacy.CardHoverImage ?? model.Legacy.CardImage)
          : model.Legacy.CardImage;
        if (model.Legacy.ShowCard && image != null)
        {
          var border_offset = HostUtils.RunningOnOSX ? 0 : Ruler.MarcomCardBorderThick;

          graphics.DrawImage(image, 0, 0, w, h);

          var hover_thick = model.Legacy.CardHoverBorder;
          // The pen is centered on the rectangle's path, so insetting by half its thickness keeps
          // the stroke inside the control. With thickness 4 on a 200-wide card, the path runs from
          // 2 to 198 and the stroke covers 0 to 200.
          if (m_hover && !noLogo && hover_thick > 0)
          {
            using (var pen = new Pen(m_theme.Border, hover_thick))
            {
              graphics.DrawRectangle(pen, (float)(hover_thick / 2f), (float)(hover_thick / 2f), this.Size.Width - (hover_thick), this.Size.Height - (hover_thick));
            }
          }
          else
          {
            using (var pen = new Pen(border, Ruler.MarcomCardBorderThick))
              graphics.DrawRectangle(pen, 0, 0, w - border_offset, h - Ruler.MarcomCardBorderThick);
          }
        }
      }
      finally
      {
        border?.Dispose();
      }
    }
  }
}
