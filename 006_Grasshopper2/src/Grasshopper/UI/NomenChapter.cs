/*
 * One chapter of Nomen.Categorise output: a named list of sections in the order they first
 * appeared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Grasshopper.Extensions;

namespace Grasshopper.UI
{
  public sealed class NomenChapter<T>
  {
    private readonly List<NomenSection<T>> _sections;

    public NomenChapter(string name)
    {
      Name = name;
      _sections = new List<NomenSection<T>>();
    }

    /// <summary>
    /// Finds the section whose name matches the item's section under the given comparison, newest
    /// first. If none matches, it opens a new section at the end, which keeps the first spelling it
    /// was given.
    /// </summary>
    internal void Insert(T item, Nomen nomen, StringComparison comparison)
    {
      for (int i = _sections.Count - 1; i >= 0; i--)
      {
        if (_sections[i].Name.Equals(nomen.Section, comparison))
        {
          _sections[i].Insert(item);
          return;
        }
      }

      _sections.Add(new NomenSection<T>(nomen.Section));
      _sections.Last().Insert(item);
    }

    public string Name { get; }

    public int Count
    {
      get { return _sections.Count; }
    }

    public NomenSection<T> this[int index]
    {
      get { return _sections[index]; }
    }

    public IEnumerable<NomenSection<T>> Sections
    {
      get
      {
        for (int i = 0; i < _sections.Count; i++)
          yield return _sections[i];
      }
    }
  }
}
