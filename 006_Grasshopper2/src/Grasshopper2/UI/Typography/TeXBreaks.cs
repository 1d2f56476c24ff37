using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Grasshopper2.UI.Typography
{
  /// <summary>
  /// Collection of pending breaks, sorted in ascending Index order.
  /// </summary>
  internal sealed class TeXBreaks
  {
    /// <summary>
    /// Breaks are appended in ascending Index order, so the newest and highest-index break sits at
    /// the end; the public views read this list back to front.
    /// </summary>
    private readonly List<TeXBreak> _list;

    public TeXBreaks(int capacity = 100) {
      _list = new List<TeXBreak>(capacity);
    }

    /// <summary>
    /// The number of breaks currently held in the set.
    /// </summary>
    public int Count {
      get {
        return _list.Count;
      }
    }

    /// <summary>
    /// Sequence of all currently-held breaks, ordered by increasing Index.
    /// </summary>
    [SuppressMessage("ReSharper", "UseMethodAny.0")]
    public IEnumerable<TeXBreak> Breaks {
      get {
        // Reverse iteration means callers see the most recently added break first, and the indexer
        // uses the same order.
        for (int i = _list.Count - 1; i >= 0; i--) {
          yield return _list[i];
        }
      }
    }

    /// <summary>
    /// Add a break to the set.
    /// </summary>
    public void Add(TeXBreak @break) {
      if (@break == null) {
        throw new ArgumentNullException("break");
      }
      _list.Add(@break);
    }

    /// <summary>
    /// Drop all breaks from the set.
    /// </summary>
    public void DeactivateAll() {
      _list.Clear();
    }

    /// <summary>
    /// Drop all breaks from inclusive start to inclusive end.
    /// </summary>
    public void DeactivateRange(int first, int last) {
      // Both ends are inclusive, so first 2 and last 4 removes three entries; an out-of-range pair
      // throws from RemoveRange.
      int count = last - first + 1;
      _list.RemoveRange(first, count);
    }

    /// <summary>
    /// Drop all breaks prior to and including a specified one.
    /// </summary>
    public void DeactivateUpTo(TeXBreak @break) {
      // A break not held in the set is ignored rather than treated as an error.
      int index = _list.IndexOf(@break);
      if (index < 0) {
        return;
      }

      if (index == _list.Count - 1) {
        DeactivateAll();
        return;
      }

      DeactivateRange(0, index);
    }

    /// <summary>
    /// Drops all breaks that aren't at the highest current break index.
    /// For example, if some breaks end at position 15 while 
    /// other breaks end at position 22, we drop everything ending at position 15.
    /// </summary>
    public void DeactivateIncomplete() {
      // On an empty list the loop never runs and nothing is removed, so the int.MinValue seed is
      // never compared.
      int maxIndex = int.MinValue;
      foreach (TeXBreak b in _list) {
        maxIndex = Math.Max(maxIndex, b.Index1);
      }
      for (int i = _list.Count - 1; i >= 0; i--) {
        if (_list[i].Index1 < maxIndex) {
          _list.RemoveAt(i);
        }
      }
    }

    #region Convenience methods

    /// <summary>
    /// List-like access, in the same order as Breaks.
    /// </summary>
    public TeXBreak this[int index] {
      get {
        // Maps public index 0 to the last stored break; with 5 breaks, index 1 reads stored slot
        // 3.
        return _list[_list.Count - index - 1];
      }
    }

    /// <summary>
    /// The break with the lowest total demerits in the set, or null if the set is empty.
    /// </summary>
    public TeXBreak Best {
      get {
        if (Count == 0) {
          return null;
        }

        TeXBreak best = _list[0];
        // Strict less-than keeps the earliest stored break when demerits tie.
        long mind = best.TotalDemerits;
        for (int i = 1; i < _list.Count; i++) {
          if (_list[i].TotalDemerits < mind) {
            mind = _list[i].TotalDemerits;
            best = _list[i];
          }
        }
        return best;
      }
    }

    /// <summary>
    /// Remove all but the most-compatible break at any Index.
    /// </summary>
    /// <returns>The number of breaks removed.</returns>
    public int Clean() {
      return Clean(_list);
    }
    
    /// <summary>
    /// Quadratic pairwise pass that keeps one break per Index1, preferring lower TotalDemerits and
    /// the earlier entry on ties.
    /// </summary>
    private static int Clean(List<TeXBreak> list) {
      int count = list.Count;
      for (int i = 0; i < count; i++) {
        // Removals shrink the list below the starting count, so the loop bound is checked again
        // here.
        if (i >= list.Count) {
          break;
        }
        for (int j = list.Count - 1; j > i; j--) {
          if (list[i].Index1 == list[j].Index1) {
            if (list[i].TotalDemerits <= list[j].TotalDemerits) {
              list.RemoveAt(j);
            } else {
              list.RemoveAt(i);
              // Slot i now holds the next entry, so step back to revisit it, then restart the
              // inner scan against the new survivor.
              i--;
              break;
            }
          }
        }
      }

      // The starting count minus what remains gives the number removed, e.g. 7 in and 4 left
      // returns 3.
      return count - list.Count;
    }

    #endregion
  }
}
