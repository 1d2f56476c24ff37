/*
 * Turns an equality delegate into an IEqualityComparer, as CreatePluralityMap's dictionary needs;
 * hashing still uses each object's own GetHashCode, so the delegate should only equate objects
 * with equal hashes.
 */
using System;
using System.Collections.Generic;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Converts a function into a comparer.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  internal class ComparerWrapper<T> : IEqualityComparer<T>
  {
    private readonly Func<T, T, bool> _comparer;

    public ComparerWrapper(Func<T, T, bool> comparer)
    {
      _comparer = comparer ?? throw new ArgumentNullException("comparer");
    }

    public bool Equals(T x, T y)
    {
      return _comparer(x, y);
    }

    public int GetHashCode(T obj)
    {
      return obj.GetHashCode();
    }
  }
}
