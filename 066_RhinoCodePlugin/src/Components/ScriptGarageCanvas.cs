using System;
using System.Collections.Specialized;
using System.Linq;

using Eto.Drawing;
using Eto.Forms;

using Rhino.Runtime.Code.Editor.Aspects;
using RhinoCodeEditor.Components;

namespace RhinoCodePlugin.Components;

/// <summary>
/// Specialized control to display the different scripts in the garage.
/// </summary>
public class ScriptGarageCanvas : BaseDrawable
{
  /// <summary>
  /// Gets the data context binding to specify where from to retrieve the codes.
  /// </summary>
  public BindableBinding<ScriptGarageCanvas, ICodesAspect> CodesBinding
  {
    // A fresh binding is built on every get; it reads and writes through the Codes property, so
    // setting it goes through the unsubscribe and resubscribe steps.
    get { return new BindableBinding<ScriptGarageCanvas, ICodesAspect>(this, Binding.Property<ICodesAspect>(nameof(Codes))); }
  }
  protected ICodesAspect m_codes;
  /// <summary>
  /// Gets and sets the codes to display whilst given the theme is available.
  /// </summary>
  public ICodesAspect Codes
  {
    get => m_codes;
    set
    {
      if (m_codes == value) { return; }
      // Unsubscribe from the old collection before replacing it, otherwise a discarded collection
      // would keep invalidating this control and keep it alive through the event handler.
      EndCodes(m_codes);
      m_codes = value;
      BeginCodes(m_codes);
      OnPropertyChanged(nameof(Codes));
      // Repaint at once because the grid content depends entirely on the current collection.
      Invalidate();
    }
  }

  /// <summary>
  /// Gets the data context binding to specify where from to retrieve the layout orientation.
  /// </summary>
  public BindableBinding<ScriptGarageCanvas, bool> IsVerticalBinding
  {
    get { return new BindableBinding<ScriptGarageCanvas, bool>(this, Binding.Property<bool>(nameof(IsVertical))); }
  }
  protected bool m_vertical;
  /// <summary>
  /// Gets and sets to determine whether the layout orientation is vertical.
  /// </summary>
  public bool IsVertical
  {
    get => m_vertical;
    set
    {
      if (m_vertical == value) { return; }
      m_vertical = value;
      OnPropertyChanged(nameof(IsVertical));
    }
  }

  /// <inheritdoc/>
  protected override void OnThemeChanged()
  {
    base.OnThemeChanged();

    // Button size is only known once a theme is set; until then it stays empty and the hit test
    // maps every point to index zero.
    m_buttonSize = RhinoCodeEditor.UI.Ruler.GetSizeOf(RhinoCodeEditor.UI.IconSize.Default);
  }

  /// <inheritdoc/>
  protected override void OnPaint(PaintEventArgs e)
  {
    base.OnPaint(e);
    // Without a theme there are no colors or icons to draw, so nothing is painted.
    if (Theme is null) { return; }

    var graphics = e.Graphics;
    int width = Size.Width - RhinoCodeEditor.Themes.Theme.LayoutPadding;
    int bsize = m_buttonSize.Width;
    int x = RhinoCodeEditor.Themes.Theme.LayoutPadding;
    int y = RhinoCodeEditor.Themes.Theme.LayoutPadding;
    using var borderBrush = new SolidBrush(Theme.BorderColor);
    using var borderPen = new Pen(borderBrush, 1f);
    // A null collection paints as an empty grid rather than failing.
    var scripts = ((IListAspect<ICodeItem>?)m_codes)?.GetItems() ?? Enumerable.Empty<ICodeItem>();

    foreach (var script in scripts)
    {
      // Go to next row when the item doesn't fit anymore.
      int bounds_width = bsize + RhinoCodeEditor.Themes.Theme.LayoutSpacing;
      // Wrap when the next cell would reach the right padding edge; the first item of a row is
      // placed even if it alone is too wide.
      if (x + bounds_width >= width)
      {
        x = RhinoCodeEditor.Themes.Theme.LayoutPadding;
        y += bsize + RhinoCodeEditor.Themes.Theme.LayoutSpacing;
      }

      // Determine the code item's bounds.
      var bounds = new RectangleF(x, y, bsize, bsize);

      // Fill in the margins area with the border color if we're hovering over the item.
      if (m_hover && bounds.Contains(m_mouse))
      {
        // Hover only highlights while the pointer is inside the control; m_mouse keeps its last
        // value after the pointer leaves.
        graphics.FillRectangle(borderBrush, bounds);
      }
      // Otherwise we just draw the border.
      else
      {
        graphics.DrawRectangle(borderPen, bounds);
      }

      // Display the icon based on the language.
      if (Theme.TryGetIcon(script.Code.Language.Id, out Icon? icon, RhinoCodeEditor.UI.IconStyle.Default))
      {
        // Center the icon within the bounds.
        int offset = Convert.ToInt32((bsize - icon.Height) / 2f);
        // Icons without a match for the language leave only the cell border drawn.
        graphics.DrawImage(icon, x + offset, y + offset);
      }

      // Next item.
      x += bounds_width;
    }
  }

  /// <inheritdoc/>
  protected override void OnMouseEnter(MouseEventArgs e)
  {
    base.OnMouseEnter(e);
    m_hover = true;
    Invalidate();
  }

  /// <inheritdoc/>
  protected override void OnMouseMove(MouseEventArgs e)
  {
    base.OnMouseMove(e);
    m_mouse = e.Location;
    Invalidate();
  }

  /// <inheritdoc/>
  protected override void OnMouseDown(MouseEventArgs e)
  {
    base.OnMouseDown(e);
  }

  /// <inheritdoc/>
  protected override void OnMouseUp(MouseEventArgs e)
  {
    base.OnMouseUp(e);

    // Determine the clicked script item to load in the editor and execute.
    if (TryGetScriptAt(e.Location, out ICodeItem? script))
    {
      // A hit always yields a non-null item here, so only a missing collection skips the run.
      m_codes?.RestoreAndRun(script);
    }
  }

  /// <inheritdoc/>
  protected override void OnMouseLeave(MouseEventArgs e)
  {
    base.OnMouseLeave(e);
    m_hover = false;
    Invalidate();
  }

  /// <summary>
  /// Invoked whenever the value for <see cref="Codes"/> is set.
  /// </summary>
  /// <param name="codes">The new codes aspect instance to configure this object with.</param>
  protected virtual void BeginCodes(ICodesAspect? codes)
  {
    if (codes is not null)
    {
      codes.CollectionChanged += OnCodesChanged;
    }
  }
  /// <summary>
  /// Invoked whenever the value for <see cref="Codes"/> is set.
  /// </summary>
  /// <param name="codes">The old codes aspect instance to discard from this object.</param>
  protected virtual void EndCodes(ICodesAspect? codes)
  {
    if (codes is not null)
    {
      codes.CollectionChanged -= OnCodesChanged;
    }
  }

  /// <summary>
  /// Gets the code item instance whose bounds are associated with the given point offset.
  /// </summary>
  /// <param name="point">The point to determine a script item of the codes collection.</param>
  /// <param name="script">The determined script item if available.</param>
  protected bool TryGetScriptAt(PointF point, out ICodeItem? script)
  {
    // Calculate the index of the item under the given point.
    script = null;
    if (m_codes is null) { return false; }
    int bounds = m_buttonSize.Width + RhinoCodeEditor.Themes.Theme.LayoutSpacing;
    // Column count comes from the full width, while painting wraps against width minus padding and
    // offsets cells by the padding. With 24 pixel buttons, spacing 4 and width 100, this gives 3
    // columns of 28 pixels. Hits near the edges can therefore land on a neighbouring cell index.
    int cols = Convert.ToInt32(Math.Floor(Size.Width / (float)bounds));
    int col = Convert.ToInt32(Math.Floor(point.X / bounds));
    int index = Convert.ToInt32(Math.Floor(point.Y / bounds)) * cols + col;
    // Points past the last item or at negative coordinates select nothing.
    if (index >= 0 && index < m_codes.Count)
    {
      script = m_codes.GetItemAt(index);
      return true;
    }
    return false;
  }

  /// <summary>
  /// Invoked whenever the <see cref="m_codes"/> collection changed.
  /// </summary>
  /// <remarks>
  /// For more information see
  /// INotifyCollectionChanged.CollectionChanged
  /// </remarks>
  protected void OnCodesChanged(object? _1, NotifyCollectionChangedEventArgs _2)
  {
    // Any change to the collection, whether an add, remove, move or reset, simply triggers a full
    // repaint.
    Invalidate();
  }

  #region members

  /// <summary>
  /// Whether the mouse is currently over the control.
  /// </summary>
  protected bool m_hover;

  /// <summary>
  /// The current mouse position relative to the control.
  /// </summary>
  protected PointF m_mouse = PointF.Empty;

  /// <summary>
  /// The size if buttons from the current theme setting.
  /// </summary>
  protected Size m_buttonSize = Size.Empty;

  #endregion
}
