/*
 * Collects distinct, non-blank conversion messages grouped by Merit, with one HashSet per merit in
 * a six-slot array indexed by the enum's integer value. A set is created only when its first
 * message arrives, so every reader treats a null slot as empty. Add locks while creating and
 * filling a set; readers take no lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Grasshopper.Types.Conversion;

namespace Grasshopper.Data
{
  public sealed class ConversionRecord
  {
    readonly HashSet<string>[] _records;
    readonly object _lock = new object();

    public ConversionRecord()
    {
      // Slots are addressed by (int)merit, so a merit outside 0 to 5 throws
      // IndexOutOfRangeException in each method.
      _records = new HashSet<string>[6];
    }

    public int Count
    {
      get
      {
        int count = 0;
        foreach (var hashSet in _records)
        {
          if (hashSet != null)
            count += hashSet.Count;
        }

        return count;
      }
    }

    public int CategoryCount(Merit merit)
    {
      var records = _records[(int) merit];
      return records?.Count ?? 0;
    }

    public IEnumerable<string> Messages(Merit merit)
    {
      int index = (int) merit;
      var hashset = _records[index];

      if (hashset == null)
        return Array.Empty<string>();

      return hashset;
    }

    public IEnumerable<(Merit merit, string message)> AllMessages
    {
      get
      {
        // Walks slots in index order, so lower merit values come first.
        for (int index = 0; index < _records.Length; index++)
        {
          var hashset = _records[index];
          if (hashset == null)
            continue;

          foreach (var s in hashset)
            yield return ((Merit) index, s);
        }
      }
    }
    
    public void Add(Merit merit, string message)
    {
      if (string.IsNullOrWhiteSpace(message))
        return;

      int index = (int) merit;
      lock (_lock)
      {
        if (_records[index] == null)
          _records[index] = new HashSet<string>();
        _records[index].Add(message);
      }
    }
  }
}
