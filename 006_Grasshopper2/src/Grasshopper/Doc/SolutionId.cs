using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Provides a structure to store monotonic Solution ids.
  /// </summary>
  public readonly struct SolutionId : IEquatable<SolutionId>, IComparable<SolutionId>
  {
    /// <summary>
    /// Starts at 1 and Next adds before returning, so the first id handed out is 2; 0 is None.
    /// </summary>
    private static long _staticCounter = 1;

    private readonly long _counter;

    /// <summary>
    /// Returns true if this solution id has been marked as cancelled.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public static bool IsCancelled(SolutionId id) => IsCancelled(id._counter);

    /// <summary>
    /// Returns true if the this value reprecents a cancelled solution ID.
    /// </summary>
    /// <returns></returns>
    public static bool IsCancelled(long sixtyFourBitHash)
    {
      lock (_cancelledIds) return _cancelledIds.Contains(sixtyFourBitHash);
    }

    /// <summary>
    /// Shared by every document in the process and never trimmed.
    /// </summary>
    private static readonly HashSet<long> _cancelledIds = new HashSet<long>();

    internal static void Cancel(SolutionId id)
    {
      if (id.IsValid)
      {
        lock (_cancelledIds)
          _cancelledIds.Add(id._counter);
      }
    }

    public static System.Collections.Generic.IEnumerable<SolutionId> CancelledIds
    {
      get
      {
        long[] ids;
        lock (_cancelledIds)
          ids = _cancelledIds.ToArray();

        // ids always has a value after ToArray; CancelledIds yields newest first, walking the
        // sorted array from the end.
        if (ids is not null)
        {
          Array.Sort(ids);
          for (int i = ids.Length - 1; i >= 0; i--)
            yield return new SolutionId(ids[i]);
        }
      }
    }

    private SolutionId(long id)
    {
      _counter = id;
    }

    /// <summary>
    /// Gets the value representing no Id assigned.
    /// </summary>
    public static SolutionId None => new SolutionId(0);

    internal static SolutionId Next => new SolutionId(Interlocked.Add(ref _staticCounter, 1));

    /// <summary>
    /// ==, Equals, != and CompareTo all compare counters; None == None is true, as is
    /// None.Equals(None).
    /// </summary>
    public static bool operator ==(SolutionId a, SolutionId b) => a._counter == b._counter;
    public static bool operator !=(SolutionId a, SolutionId b) => a._counter != b._counter;
    public static bool operator <(SolutionId a, SolutionId b) => a._counter < b._counter;
    public static bool operator <=(SolutionId a, SolutionId b) => a._counter <= b._counter;
    public static bool operator >(SolutionId a, SolutionId b) => a._counter > b._counter;
    public static bool operator >=(SolutionId a, SolutionId b) => a._counter >= b._counter;

    public override int GetHashCode()
    {
      var high = (int)(_counter >> 32);
      var low = (int)(_counter);
      // Folds the high and low 32 bits together with OR; for counters below 2^32 the result equals
      // the counter.
      return high | low;
    }
    public int GetHashCode(out long sixtyFourBitHashCode)
    {
      sixtyFourBitHashCode = _counter;
      return this.GetHashCode();
    }

    public override string ToString()
    {
      if (IsValid) return "#" + _counter;
      return "None";
    }

    public override bool Equals(object obj)
    {
      if (obj is SolutionId)
      {
        var other = (SolutionId)obj;
        return this.Equals(other);
      }

      return false;
    }

    public bool Equals(SolutionId other)
    {
      return _counter.Equals(other._counter);
    }

    public int CompareTo(SolutionId other)
    {
      return _counter.CompareTo(other._counter);
    }

    /// <summary>
    /// Gets a value indicating whether this solution id is valid.
    /// </summary>
    public bool IsValid => _counter > 0;
  }
}
