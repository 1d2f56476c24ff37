/*
 * Named bucket of items in insertion order, the innermost level of Nomen.Categorise output. Only
 * this assembly can add items, and Items enumerates the live list lazily.
 */
using System.Collections.Generic;

namespace Grasshopper.UI
{
  public sealed class NomenSection<T>
  {
    private readonly List<T> _items;

    public NomenSection(string name)
    {
      Name = name;
      _items = new List<T>();
    }

    internal void Insert(T item)
    {
      _items.Add(item);
    }

    public string Name { get; }

    public int Count
    {
      get { return _items.Count; }
    }

    public T this[int index]
    {
      get { return _items[index]; }
    }

    public IEnumerable<T> Items
    {
      get
      {
        for (int i = 0; i < _items.Count; i++)
          yield return _items[i];
      }
    }
  }
}
