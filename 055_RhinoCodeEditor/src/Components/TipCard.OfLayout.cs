/*
 * Draws a tooltip-style card with a bold, unwrapped header above a word-wrapped tip, framed by a
 * border and a filled corner triangle in the current message kind's colour. Show and ShowLater
 * replace the formatted texts, then call the base card's immediate or delayed show, which sizes
 * the window through ComputeSize. LayoutTipCard positions the header and tip from the same text
 * measurements, so they line up with the computed height. Fonts come from the theme in
 * OnThemeChanged and are applied when text is formatted.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Extensions;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Simple interactable card with a tooltip.
/// </summary>
public abstract class TipCard<TLayout>
  : MessageCard<TLayout> where TLayout : TipCardLayout, new()
{
  // Member Variables -------------------------------------------------------

  protected Font?    m_headerFont;
  protected Font?    m_tipFont;

  /// <summary>
  /// Milliseconds ShowLater and HideLater wait before acting.
  /// </summary>
  protected int m_delay = 1000;
  /// <summary>
  /// Length in pixels of both legs of the corner triangle.
  /// </summary>
  protected int m_arrowSize = 15;

  protected FormattedText m_headerFmt = new FormattedText();
  protected FormattedText m_tipFmt = new FormattedText();

  protected MessageKind m_kind = MessageKind.Tip;

  // Constructor ------------------------------------------------------------

  public TipCard(Window owner) : base(owner)
  { }

  // Methods ----------------------------------------------------------------

  public Task ShowLater(
    Point position,
    string header,
    string tip)
  {
    // A card needs both a header and a tip; if either is missing, the previous text and visibility
    // are left untouched.
    if (string.IsNullOrEmpty(header) ||
        string.IsNullOrEmpty(tip))
      return Task.CompletedTask;

    // The old formatted texts are disposed before being replaced.
    m_headerFmt?.Dispose();
    m_tipFmt?.Dispose();
    
    m_headerFmt = FormatHeader(header ?? string.Empty);
    m_tipFmt = FormatTip(tip ?? string.Empty);

    return ShowCardLater(position, m_delay);
  }

  public void Show(Point position, string header, string tip)
  {
    if (string.IsNullOrEmpty(header) ||
        string.IsNullOrEmpty(tip))
      return;

    m_headerFmt?.Dispose();
    m_tipFmt?.Dispose();
    
    m_headerFmt = FormatHeader(header ?? string.Empty);
    m_tipFmt = FormatTip(tip ?? string.Empty);

    ShowCard(position);
  }

  public Task HideLater() => HideCardLater(m_delay);
  public void Hide() => HideCard();

  // Event Handlers ---------------------------------------------------------

  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();

    // These fonts are read only when FormatHeader and FormatTip build new text.
    m_headerFont = Theme.FontPrimary.WithStyle(FontStyle.Bold);
    m_tipFont = Theme.FontMedium;
  }

  protected override Size ComputeSize()
  {
    var headerSize = (Size)m_headerFmt.Measure();
    var tipSize = (Size)m_tipFmt.Measure();

    // With padding 10 on each side (Vertical 20), a 16-pixel header, 5 spacing and a 40-pixel tip,
    // the height is 81; the width stays at the client width.
    var height = m_padding.Vertical +
                 headerSize.Height +
                 m_spacing.Height +
                 tipSize.Height;

    return new Size(this.ClientSize.Width, height);
  }

  protected override void DrawCard(Graphics g, TLayout layout)
  {
    // The order matters: contents fill the background first, then the border and arrow are painted
    // over it.
    DrawContents(g, layout);
    DrawBorder(g, layout);
    DrawArrow(g, layout);
  }

  protected virtual void DrawContents(Graphics g, TLayout layout)
  {
    using var b = new SolidBrush(Theme.TipCardTextColor);
    
    g.FillRectangle(Theme.TipCardFieldColor, layout.Bounds);

    m_headerFmt.ForegroundBrush = b;
    g.DrawText(m_headerFmt, layout.HeaderPoint);

    m_tipFmt.ForegroundBrush = b;
    g.DrawText(m_tipFmt, layout.TipPoint);
  }

  protected virtual void DrawArrow(Graphics g, TLayout layout)
  {
    using var b = new SolidBrush(Theme.GetMessageColor(m_kind));
    using var path = new GraphicsPath();

    // Three lines form a right triangle in the top-left corner, with legs m_arrowSize long along
    // the top and left edges.
    path.AddLine(0, 0, 0, m_arrowSize);
    path.AddLine(0, m_arrowSize, m_arrowSize, 0);
    path.AddLine(m_arrowSize, 0, 0, 0);

    g.FillPath(b, path);
  }

  protected virtual void DrawBorder(Graphics g, TLayout layout)
  {
    using var b = new SolidBrush(Theme.GetMessageColor(m_kind));
    
    // The bottom-right corner is pulled in by 2 pixels on each axis.
    g.DrawRectangle(
      b.Color,
      new Rectangle(
        layout.Bounds.TopLeft,
        layout.Bounds.BottomRight - 2));
  }

  protected TipCardLayout LayoutTipCard(Rectangle bounds)
  {
    var headerSize = (Size)m_headerFmt.Measure();

    var headerPoint = new Point(
      m_padding.Left,
      m_padding.Top);

    // With padding 10, a 16-pixel header and 5 spacing, the tip starts at (10, 31), matching
    // ComputeSize.
    var tipPoint = new Point(
      m_padding.Left,
      m_padding.Top + headerSize.Height + m_spacing.Height);

    return new TipCardLayout(bounds, headerPoint, tipPoint);
  }

  protected FormattedText FormatHeader(string header)
  {
    // Text width is the client width minus horizontal padding, for example 300 − 20 = 280, clamped
    // at zero.
    var width = this.ClientSize.Width - m_padding.Horizontal;
    width = width < 0 ? 0 : width;

    var headerText = new FormattedText
    {
      Text = header,
      MaximumWidth = width,
      Wrap = FormattedTextWrapMode.None,
      Font = m_headerFont,
    };
    
    return headerText;
  }

  protected FormattedText FormatTip(string tip)
  {
    var width = this.ClientSize.Width - m_padding.Horizontal;
    width = width < 0 ? 0 : width;

    var headerText = new FormattedText
    {
      Text = tip,
      MaximumWidth = width,
      Wrap = FormattedTextWrapMode.Word,
      Font = m_tipFont,
    };

    return headerText;
  }
}
