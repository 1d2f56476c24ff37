/*
 * Keeps a list of named views, each identified by its name compared without case, and stores it
 * under "Views" when saving and loading. Add replaces a view with the same name in place or
 * appends a new one, and Remove drops the first matching view. Add, Remove and the copies returned
 * by Views and OrderedViews all run under a single lock. Count, Store and the constructors read
 * the array without taking it.
 */
using GrasshopperIO;
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Extensions;

namespace Grasshopper.Doc
{
  public sealed class NamedViews : IStorable
  {
    private readonly object _lock = new object();
    private NamedView[] _views;

    public NamedViews()
    {
      _views = new NamedView[0];
    }

    public NamedViews(IReader reader)
    {
      // A null result from the reader becomes an empty array.
      _views = reader.StorableArray<NamedView>((Name)"Views") ?? new NamedView[0];
    }

    public void Store(IWriter writer)
    {
      writer.StorableArray<NamedView>((Name)"Views", _views);
    }

    public IEnumerable<NamedView> Views
    {
      get
      {
        NamedView[] duplicates;
        // Callers get a copy taken under the lock, so later Add or Remove calls do not change what
        // they are enumerating.
        lock (_lock) { duplicates = _views.Duplicate(); }
        return duplicates;
      }
    }

    public IEnumerable<NamedView> OrderedViews
    {
      get
      {
        NamedView[] duplicates;
        lock (_lock) { duplicates = _views.Duplicate(); }
        // Sorts the copy by category ignoring case, then by name using ordinal comparison.
        Array.Sort(duplicates);
        return duplicates;
      }
    }

    public int Count => _views.Length;

    public bool Remove(string name)
    {
      lock (_lock)
      {
        for (var index = 0; index < _views.Length; index++)
        {
          if (string.Equals(name, _views[index].Name, StringComparison.OrdinalIgnoreCase))
          {
            _views = _views.RemoveAt(index);
            return true;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// Returns false only for a null view. Otherwise it returns true, whether the view replaced an
    /// existing one or was appended.
    /// </summary>
    public bool Add(NamedView view)
    {
      if(view is null) { return false; }
      lock (_lock)
      {
        for(int q = 0; q<_views.Length; q++)
        {
          if (string.Equals(view.Name, _views[q].Name, StringComparison.OrdinalIgnoreCase))
          {
            // Replace
            _views[q] = view;
            return true;
          }
        }

        _views = _views.Append(view);
        return true;
      }
    }
  }
}
