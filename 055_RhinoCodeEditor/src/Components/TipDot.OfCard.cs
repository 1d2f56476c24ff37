/*
 * Draws a small themed icon that switches to its hovered style while the mouse is over it. While
 * hovered, it asks a subclass to show a card below and to the right of the dot. m_isHover links
 * the mouse handlers with painting, and the handlers repaint only when it flips.
 */
using Eto.Drawing;
using Eto.Forms;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Toolip "dot" that shows additional information when hovering the mouse over.
/// </summary>
public abstract class TipDot<TCard> : BaseDrawable
{
  // Member Varibales -------------------------------------------------------

  protected readonly TCard m_card;
  protected bool           m_isHover = false;

  // Constructor ------------------------------------------------------------

  public TipDot(TCard card)
  {
    m_card = card;
  }

  // Methods ----------------------------------------------------------------

  protected abstract void ShowCard(Point position);
  protected abstract void HideCard();

  // Event Handlers ---------------------------------------------------------

  protected readonly IconSet m_iconSet
    = new IconSet("editor.controls.tipDot", IconSize.Compact);

  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();

    // The control takes the theme's compact icon size, which the paint step uses to centre the
    // icon.
    this.Size = Theme.GetIconSize(IconSize.Compact);
    m_iconSet.UpdateTheme();
  }

  protected override void OnPaint(PaintEventArgs e)
  {
    base.OnPaint(e);

    var style = m_isHover
      ? IconStyle.Hovered
      : IconStyle.Normal;

    if (m_iconSet.TryGetIcon(style, out var icon))
    {
      // Centres the icon vertically; a 16-pixel control with a 12-pixel icon draws it at y = 2.
      var height = Convert.ToInt32((this.Size.Height - icon.Height) / 2f);
      e.Graphics.DrawImage(icon, 0, height);
    }
  }

  protected override void OnMouseMove(MouseEventArgs e)
  {
    base.OnMouseMove(e);

    // Moves over the 1-pixel outer rim do not count as hover.
    if (Enabled == false || IsHit(e.Location) == false)
      return;

    // The card is anchored 5 pixels past the dot's bottom-right corner, in screen coordinates, and
    // ShowCard is called on every qualifying move.
    var size = new Point(this.Size.Width + 5, this.Size.Height + 5);
    var position = (Point)PointToScreen(size);
    ShowCard(position);

    if (m_isHover == false)
    {
      m_isHover = true;
      Invalidate();
    }
  }

  protected override void OnMouseLeave(MouseEventArgs e)
  {
    base.OnMouseLeave(e);

    // Checking for "IsHit" might finicky on MacOS.
    if (Enabled == false)
      return;

    // Leaving hides the card with no hit test, so no hovered state is left behind.
    HideCard();

    if (m_isHover == true)
    {
      m_isHover = false;
      Invalidate();
    }
  }

  protected bool IsHit(PointF mouseLocation)
  {
    // A zero-sized dot can never be hit.
    if (this.Width <= 0 || this.Height <= 0)
      return false;

    var rect = new RectangleF(
      x: 1,
      y: 1,
      width: this.Width - 2,
      height: this.Height - 2);

    return rect.Contains(mouseLocation);
  }
}
