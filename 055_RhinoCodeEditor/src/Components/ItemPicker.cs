/*
 * Generic picker prompts built on the same prompt base as the command palette. Item pairs an
 * optional icon and a title with a value. ItemSelectorAspect filters items by title, ItemSelector
 * paints them as icon-and-title rows, and ValueSelector paints any value by its ToString text.
 * ValueGetter sizes a single-value entry prompt to a fixed width.
 */
namespace RhinoCodeEditor.Components
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Eto.Drawing;
  using Eto.Forms;

  using Rhino.Runtime.Code.Editor;
  using Rhino.Runtime.Code.Editor.Aspects;

  using Ruler = UI.Ruler;

  public class Item<V>
  {
    public Icon Icon
    {
      get;
    }

    public string Title
    {
      get;
    }

    public V Value
    {
      get;
    }

    public Item(Icon icon, string title, V value)
    {
      Icon = icon;
      Title = title;
      Value = value;
    }

  }

  public class ItemSelectorAspect<T, V> : SelectorOfArrayAspect<T> where T : Item<V>
  {
    public ItemSelectorAspect(IEnumerable<T> items)
      : base(items)
    {
    }

    /// <summary>
    /// Lowercases only the title; the term is not lowered here, so an uppercase letter in the term
    /// never matches.
    /// </summary>
    protected override IEnumerable<T> FilterItems(IEnumerable<T> items, string term)
    {
      foreach (var item in items)
      {
        if (item.Title.ToLower().Contains(term))
          yield return item;
      }
    }
  }

  public class ItemSelector<T, V> : SelectItemPrompt<T> where T : Item<V>
  {
    public ItemSelector(Window owner, ISelectorAspect<T> selector)
      : base(owner)
    {
      // The prompt is not kept hidden for reuse, and the selector aspect becomes the data context
      // that supplies its items.
      m_hideOnClose = false;
      DataContext = selector;
    }

    protected override void OnPromptShowing()
    {
      UI.Extensions.GetPromptGeometry(Owner, 550, 400, out var size, out var location);
      ClientSize = size;
      Location = location;
    }

    protected override void Paint(T item, CellPaintEventArgs args, bool hover)
    {
      if (Theme is null)
        return;

      var x = 0; var g = args.Graphics; var rect = (Rectangle)args.ClipRectangle;

      if(hover && !args.IsSelected)
      {
        using var path = UI.Extensions.CreateRoundedRectanglePath(rect, 3);
        g.FillPath(Theme.PromptHoverColor, path);
      }

      // Items without an icon start their title at x = 0.
      if (item.Icon is Icon icon)
      {
        var y = Convert.ToInt32((rect.Height - icon.Height) / 2f);
        g.DrawImage(icon, x, y);
        x += icon.Width + Ruler.Spacing;
      }

      var f = Theme.FontPrimary; var c = Theme.TextActiveColor;
      var yy = UI.Extensions.GetVisuallyAlignedY(f, rect.Height);
      g.DrawText(f, c, x, yy, item.Title);
    }
  }

  public class ValueGetter<V> : SelectValuePrompt<V>
  {
    public ValueGetter(Window owner, IGetterAspect<V> getter)
      : base(owner, getter)
    {
      AutoSize = true;
    }

    protected override void OnPromptShowing()
    {
      // Only the width is taken from the helper; AutoSize sets the height from the content.
      UI.Extensions.GetPromptGeometry(Owner, 550, 0, out var size, out var location);
      Width = size.Width;
      Location = location;
    }
  }

  public class ValueSelector<V> : SelectItemPrompt<V>
  {
    public ValueSelector(Window owner, ISelectorAspect<V> selector)
      : base(owner)
    {
      m_hideOnClose = false;
      DataContext = selector;
    }

    protected override void OnPromptShowing()
    {
      // A shorter list than the command palette: 550 by 250.
      UI.Extensions.GetPromptGeometry(Owner, 550, 250, out var size, out var location);
      ClientSize = size;
      Location = location;
    }

    protected override void Paint(V value, CellPaintEventArgs args, bool hover)
    {
      if (Theme is null || value is null)
        return;

      var x = 0;
      var g = args.Graphics;
      var rect = (Rectangle)args.ClipRectangle;

      if (hover && !args.IsSelected)
      {
        using var path = UI.Extensions.CreateRoundedRectanglePath(rect, 3);
        g.FillPath(Theme.PromptHoverColor, path);
      }

      // Row text is the value's ToString, so what the row shows depends on the value's type.
      var text = value.ToString(); var font = Theme.FontPrimary; var color = Theme.TextActiveColor;
      var y = UI.Extensions.GetVisuallyAlignedY(font, rect.Height);
      g.DrawText(font, color, x, y, text);
    }
  }
}
