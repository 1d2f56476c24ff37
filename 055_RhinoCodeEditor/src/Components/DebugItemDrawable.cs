using System.Linq.Expressions;
using Eto.Drawing;
using Eto.Forms;
using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.UI;
namespace RhinoCodeEditor.Components;
/// <summary>
/// Drawable for one debug tree row that paints an optional icon followed by a single line of title
/// text.
/// </summary>
public abstract class DebugItemDrawable<TItem> : BaseDrawable
  where TItem : class, IDebugItem
{
  protected string m_title = string.Empty;
  protected bool m_selected;
  protected bool m_isExpandable;
  protected SolidBrush m_activeTextBrush = Brushes.Black;
  protected SolidBrush m_accentActiveTextBrush = Brushes.Black;
  public DebugItemDrawable()
  {
    // Title is bound one way from the item, while IsExpandable is bound two way.
    this.BindDataContext(
      c => c.Title,
      (IDebugItem m) => m.Title);
    this.BindDataContext(
      c => c.IsExpandable,
      (IDebugItem m) => m.IsExpandable,
      DualBindingMode.TwoWay,
      false,
      false);
  }
  /// <summary>
  /// Gets a value whether this abstract <see cref="BaseDrawable"/> has a concrete <see cref="IDebugItem"/>.
  /// </summary>
  public bool HasItem
  {
    // False when the data context is null or belongs to another item type. Item then returns null.
    get => base.DataContext is TItem;
  }
  /// <summary>
  /// Gets the concrete <see cref="TItem"/>, or if <see cref="HasItem"/> is false, then <see langword="null"/> is returned.
  /// </summary>
  public TItem Item
  {
    get => base.DataContext as TItem;
  }
  /// <summary>
  /// Gets or sets the current actual title of the concrete <see cref="IDebugItem"/>.
  /// </summary>
  public string Title
  {
    get => m_title;
    set
    {
      // A null title is stored as empty so that measuring and fitting text never receive null.
      var v = value ?? string.Empty;
      if (m_title != v)
      {
        m_title = v;
        OnPropertyChanged(nameof(Title));
        // Each setter raises change and repaints only when the value really differs, which avoids
        // redraw loops through the two-way bindings.
        Invalidate();
      }
    }
  }
  /// <summary>
  /// Gets or sets whether this is highlighted or not.
  /// </summary>
  public bool IsSelected
  {
    get => m_selected;
    set
    {
      if (m_selected != value)
      {
        m_selected = value;
        OnPropertyChanged(nameof(IsSelected));
        Invalidate();
      }
    }
  }
  /// <summary>
  /// Gets or sets whether this is expandable or not.
  /// </summary>
  public bool IsExpandable
  {
    get => m_isExpandable;
    set
    {
      if (m_isExpandable != value)
      {
        m_isExpandable = value;
        OnPropertyChanged(nameof(IsExpandable));
        Invalidate();
      }
    }
  }
  protected override void OnThemeChanged()
  {
    // The brushes start as black and follow the theme from here on, so text colour is only correct
    // once a theme has been applied.
    m_activeTextBrush = new SolidBrush(Theme.ActiveTextColor);
    m_accentActiveTextBrush = new SolidBrush(Theme.AccentActiveTextColor);
  }
  protected override void OnPaint(PaintEventArgs e)
  {
    DrawItem(e, Size);
  }
  /// <summary>
  /// Paints the abstract <see cref="BaseDrawable"/> in real time.
  /// </summary>
  protected virtual void DrawItem(PaintEventArgs e, Size maxSize)
  {
    int y;
    int xleft = Theme.LayoutSpacing;
    // Drawing stops as soon as the left offset leaves no room, so very narrow cells draw nothing.
    if (xleft >= maxSize.Width) return;
    var g = e.Graphics;
    // ICON
    var icon = GetItemImage(IconStyle.Default);
    if (icon is not null)
    {
      // The icon is centred vertically, e.g. height 24 with an icon of 16 gives y = 4.
      y = Convert.ToInt32((maxSize.Height - icon.Height) / 2f);
      g.DrawImage(icon, xleft, y);
      xleft += icon.Width;
    }
    xleft += Theme.LayoutSpacing;
    if (xleft >= maxSize.Width) return;
    // TEXT
    var font = Theme.FontPrimary;
    var size = (Size)g.MeasureString(font, Title);
    y = Convert.ToInt32((maxSize.Height - size.Height) / 2f);
    g.DrawText(
        font,
        IsSelected ? m_accentActiveTextBrush : m_activeTextBrush,
        xleft, y,
        Title.FitText(font, maxSize.Width - xleft, 3, "..."));
  }
  /// <summary>
  /// Called when the drawn item needs an actual <see cref="Image"/> to draw.
  /// </summary>
  protected virtual Image GetItemImage(IconStyle style)
  {
    // The default is no icon, so only spacing comes before the text.
    return default;
  }
}
