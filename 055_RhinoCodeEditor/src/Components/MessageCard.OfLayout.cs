/*
 * Provides a borderless, unfocusable popup window that draws everything on one Drawable and can be
 * shown or hidden at once or after a delay. On each paint, the subclass turns the clip rectangle
 * into a layout through LayoutCard, and DrawCard draws from that layout. ComputeSize sets the
 * window size every time the card is shown. Delayed show and hide share one pending job in m_job,
 * and every show or hide path cancels the earlier job first, so a superseded delay returns without
 * acting.
 */
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Models;
using RhinoCodeEditor.Extensions;
using RhinoCodeEditor.UI;

namespace RhinoCodeEditor.Components;

/// <summary>
/// Typical message card that can be displayed briefly on the screen and then
/// be removed automatically without any user input, such as a tooltip.
/// </summary>
public abstract class MessageCard<TLayout>
  : BaseForm
  where TLayout : MessageCardLayout, new()
{
  // Member Variables -------------------------------------------------------

  protected readonly Drawable m_bg = new Drawable();

  /// <summary>
  /// Inner margin used by subclasses for layout and sizing; changing it through the property
  /// repaints the card.
  /// </summary>
  protected Padding m_padding = new Padding(10, 10);
  /// <summary>
  /// Gap between stacked parts of the card; Height is the vertical gap.
  /// </summary>
  protected   Size  m_spacing = new Size(5, 5);

  /// <summary>
  /// The one pending delayed show or hide; EndLaterJob cancels it so an older delay cannot act
  /// after a newer request.
  /// </summary>
  protected CancellationTokenSource? m_job;

  // Properties -------------------------------------------------------------

  public Padding Padding
  {
    get => m_padding;
    set
    {
      m_padding = value;
      OnPropertyChanged(nameof(Padding));
      // Repaint so the next layout uses the new padding; the window size is only recomputed on the
      // next ShowCard.
      m_bg.Invalidate();
    }
  }

  public Size Spacing
  {
    get => m_spacing;
    set
    {
      m_spacing = value;
      OnPropertyChanged(nameof(Spacing));
      m_bg.Invalidate();
    }
  }

  // Constructor ------------------------------------------------------------

  public MessageCard(Window owner) : base(owner)
  {
    // Form Settings ----------------------------------------------------

    base.Padding = Padding.Empty;
    // A fixed starting client size; subclasses read its width when formatting text and computing
    // height.
    this.ClientSize = new Size(300, 150);
    this.Resizable = false;
    this.AutoSize = false;
    this.CanFocus = false;
    this.WindowStyle = WindowStyle.None;
    this.ShowInTaskbar = false;
    // Showing the card does not activate it, so the window underneath keeps focus while the card
    // is up.
    this.ShowActivated = false;
    this.Closeable = false;

    // On macOS the native window is also made borderless and shadowless so only the drawn card is
    // visible.
    var macOS = MacOSHelpers.ToNative(this);
    macOS.StyleMask = macOS.StyleMask | AppKit.NSWindowStyle.Borderless;
    macOS.HasShadow = false;

    // Paint Event Handler ----------------------------------------------

    m_bg.Paint += (s, e) =>
    {
      // Code editor is not available.
      if (Theme is null)
      {
        // Without a theme there are no colours or fonts to draw with, so the card stays blank.
        return;
      }

      var g = e.Graphics;
      var clippingBounds = e.ClipRectangle;
      // The layout is rebuilt from the clip rectangle on every paint rather than cached.
      var layout = LayoutCard(clippingBounds);

      DrawCard(g, layout);
    };

    this.Content = m_bg;
  }

  // Methods ----------------------------------------------------------------

  protected async Task ShowCardLater(Point position, int delay)
  {
    // ShowLater returns false when this wait was cancelled by a newer show or hide, and then
    // nothing is shown.
    if (await ShowLater(delay))
      ShowCard(position);
  }

  protected void ShowCard(Point position)
  {
    // Cancels any pending delayed hide, so a direct show wins over it.
    EndLaterJob();

    this.Location = position;
    this.Size = ComputeSize();

    m_bg.Invalidate();

    // Location and size are updated even if the card is already visible, so a visible card can be
    // moved and resized.
    if (this.Visible) return;
    this.Visible = true;
    this.Topmost = true;
  }

  protected virtual async Task HideCardLater(int delay)
  {
    EndLaterJob();

    // A hidden card needs no delay; otherwise hiding waits and is dropped if a newer request
    // cancels the job.
    if (!this.Visible || !await BeginLaterJob(delay))
      return;

    HideCard();
  }

  protected virtual void HideCard()
  {
    EndLaterJob();

    if (!this.Visible) return;
    this.Visible = false;
  }

  protected async Task<bool> ShowLater(int delay)
  {
    EndLaterJob();

    if (this.Visible) return true;
    if (!await BeginLaterJob(delay)) return false;

    return true;
  }

  protected async Task<bool> BeginLaterJob(int delay)
  {
    // A zero delay acts at once and registers no job.
    if (delay == 0) return true;

    using var ts = new CancellationTokenSource();
    // Publish the token source so EndLaterJob can cancel this wait.
    m_job = ts;

    await Task.Delay(delay);

    // Cancellation is checked only after the full delay has passed; a cancelled wait reports
    // false.
    if (ts.Token.IsCancellationRequested)
      return false;

    // Clear the slot only when this job finished normally.
    m_job = null;
    return true;
  }

  protected void EndLaterJob()
  {
    m_job?.Cancel();
    m_job = null;
  }

  // Event Handlers ---------------------------------------------------------

  protected abstract Size ComputeSize();

  protected abstract TLayout LayoutCard(Rectangle bounds);

  protected abstract void DrawCard(Graphics graphics, TLayout layout);
}

/// <summary>
/// Typical message card that can be displayed briefly on the screen and then
/// be removed automatically without any user input, such as a tooltip.
/// </summary>
public abstract class MessageCard : MessageCard<MessageCardLayout>
{
  protected MessageCard(Window owner) : base(owner)
  { }

  /// <summary>
  /// Uses the plain layout, which carries only the bounds.
  /// </summary>
  protected override MessageCardLayout LayoutCard(Rectangle bounds)
  {
    return new MessageCardLayout(bounds);
  }
}
