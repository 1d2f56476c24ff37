/*
 * Holds content items in buckets named by a fixed list of sections, each bucket kept sorted by
 * item name without regard to case. Items whose chapter matches no section are dropped. Add,
 * Replace and Clear raise ItemsChanged, which ContentGrid uses to rebuild its tiles, and Items
 * yields the buckets in section order.
 */
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using System;
using System.Collections.Generic;

namespace Grasshopper2.UI.ContentBrowser
{
  public sealed class ContentSet
  {
    private readonly string[] _sections;
    private readonly List<Content>[] _items;

    public ContentSet(params string[] sections)
    {
      // Rejected when IsNullOrEmpty reports true, raising ArgumentNullException even for an empty
      // list.
      if (sections.IsNullOrEmpty())
        throw new ArgumentNullException(nameof(sections));

      _sections = sections;
      _items = new List<Content>[sections.Length];
      for (int i = 0; i < _items.Length; i++)
        _items[i] = new List<Content>();
    }

    public event EventHandler ItemsChanged;

    public void Add(Nomen nomen, IIcon icon, object tag = null)
    {
      Add(new Content(nomen, icon, tag));
    }

    public void Clear()
    {
      // ItemsChanged fires only when some bucket actually held items.
      bool dirty = false;
      foreach (var list in _items)
      {
        if (list.Count > 0)
        {
          list.Clear();
          dirty = true;
        }
      }

      if (dirty)
        ItemsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Always raises ItemsChanged, even when nothing changed. Null entries and items with unknown
    /// chapters are skipped, and because List.Sort is not stable, items with equal names may change
    /// order.
    /// </summary>
    public void Replace(IEnumerable<Content> items)
    {
      foreach (var list in _items)
        list.Clear();

      if (items != null)
      {
        foreach (var item in items)
        {
          if (item == null)
            continue;

          int index = SectionIndex(item.Nomen.Chapter);
          if (index >= 0)
            _items[index].Add(item);
        }
      }

      var comparer = StringComparer.InvariantCultureIgnoreCase;
      foreach (var list in _items)
        list.Sort((a, b) => comparer.Compare(a.Nomen.Name, b.Nomen.Name));

      ItemsChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Add(Content content)
    {
      // Inserts before the first name that compares greater without regard to case, so an equal
      // name goes after the existing ones; adding "b" to [a, B, c] gives [a, B, b, c].
      int index = SectionIndex(content.Nomen.Chapter);
      if (index < 0)
        return;

      var list = _items[index];
      for (int i = 0; i < list.Count; i++)
      {
        if (string.Compare(list[i].Nomen.Name, content.Nomen.Name, StringComparison.InvariantCultureIgnoreCase) > 0)
        {
          list.Insert(i, content);
          ItemsChanged?.Invoke(this, EventArgs.Empty);
          return;
        }
      }
      
      list.Add(content);
      ItemsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Uses a case-sensitive invariant-culture comparison and returns -1 for chapters not in the
    /// list.
    /// </summary>
    private int SectionIndex(string section)
    {
      for (int i = 0; i < _sections.Length; i++)
      {
        if (string.Equals(_sections[i], section, StringComparison.InvariantCulture))
          return i;
      }

      return -1;
    }

    public IEnumerable<Content> Items
    {
      get
      {
        foreach (var list in _items)
          foreach (var item in list)
            yield return item;
      }
    }
  }
}
