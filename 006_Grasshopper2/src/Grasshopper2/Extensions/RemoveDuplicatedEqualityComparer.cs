using System;
using System.Collections.Generic;

namespace Grasshopper2.Extensions
{
  /// <summary>
  /// Helper class to use a predicate function as an IEqualityComparer.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  internal class RemoveDuplicatedEqualityComparer<T> : IEqualityComparer<T>
  {
    private readonly Func<T, T, bool> _func;

    public RemoveDuplicatedEqualityComparer(Func<T, T, bool> function)
    {
      _func = function;
    }

    public bool Equals(T x, T y)
    {
      return _func(x, y);
    }

    /// <summary>
    /// Hashes come from the object itself and not the function, so equal items must also have equal
    /// hash codes. A null item throws.
    /// </summary>
    public int GetHashCode(T obj)
    {
      return obj.GetHashCode();
    }
  }
}
