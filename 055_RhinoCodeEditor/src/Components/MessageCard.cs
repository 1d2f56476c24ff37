/*
 * A card window that paints all of its content on a single Drawable and binds its visibility and
 * location to a card model held in the DataContext. On each paint, the subclass turns the clip
 * rectangle into a layout and then draws that layout. Showing the card recomputes its size through
 * ComputeSize and repaints it. A theme, Padding or Spacing change only repaints.
 */
using Eto.Drawing;
using Eto.Forms;

using RhinoCodeEditor.Aspects;

namespace RhinoCodeEditor.Components
{
  public abstract class MessageCard<TCard, TLayout> : CardForm
    where TCard : class, IEditorCard
    where TLayout : MessageCardLayout, new()
  {
    protected readonly Drawable m_bg;

    protected Size m_spacing;
    protected Padding m_padding;

    /// <summary>
    /// Hides the inherited form Padding, so the form itself keeps the 0 that CardForm sets. This
    /// value is only stored here and triggers a repaint.
    /// </summary>
    public Padding Padding
    {
      get => m_padding;
      set
      {
        m_padding = value;
        m_bg.Invalidate();

        OnPropertyChanged(nameof(Padding));
      }
    }

    public Size Spacing
    {
      get => m_spacing;
      set
      {
        m_spacing = value;
        m_bg.Invalidate();

        OnPropertyChanged(nameof(Spacing));
      }
    }

    public MessageCard(Window owner)
      : base(owner)
    {
      // Create canvas
      m_bg = new Drawable();
      m_padding = new Padding(10, 10);
      m_spacing = new Size(5, 5);
      Size = new Size(300, 150);

      // Set up bindings
      VisibleBinding.BindDataContext<TCard>(m => m.Visible);
      LocationBinding.BindDataContext<TCard>(m => m.Location);

      m_bg.Paint += (s, e) =>
      {
        if (IsDisposed || Theme == null)
          return;

        var graphics = e.Graphics;
        var bounds = (Rectangle)e.ClipRectangle;
        var layout = LayoutCard(bounds);
        DrawCard(graphics, layout);
      };

      // Display contents
      Content = m_bg;
    }

    public MessageCard(Window owner, TCard card)
      : this(owner)
    {
      DataContext = card;
    }

    protected abstract Size ComputeSize();

    protected abstract TLayout LayoutCard(Rectangle bounds);

    protected abstract void DrawCard(Graphics graphics, TLayout layout);

    /// <summary>
    /// Returns null when the DataContext is not a TCard, including when the one-argument
    /// constructor was used.
    /// </summary>
    protected TCard GetModel() => DataContext as TCard;

    protected override void OnThemeChanged()
    {
      base.OnThemeChanged();
      m_bg.Invalidate();
    }

    protected override void OnVisibleChanging(bool visible)
    {
      base.OnVisibleChanging(visible);
      OnCardChanged();
    }

    protected virtual void OnCardChanged()
    {
      // The size is set before invalidating, so the repaint lays out against the new bounds.
      Size = ComputeSize();
      m_bg.Invalidate();
    }
  }
}
