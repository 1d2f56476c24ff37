using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Grasshopper2.Doc
{
  public class SolutionEventArgs : EventArgs
  {
    public SolutionEventArgs(Solution solution) => Solution = solution;

    public Document Document => Solution.Document;

    public Solution Solution { get; }

    public SolutionId SolutionId => Solution.Id;
  }

  public class SolutionIdEventArgs : EventArgs
  {
    public SolutionIdEventArgs(Document document, SolutionId id)
    {
      if (!id.IsValid)
        throw new ArgumentException("SolutionIdEventArgs may only be constructed using a valid id.");
      Document = document ?? throw new ArgumentNullException(nameof(document));
      Id = id;
    }
    public Document Document { get; }
    public SolutionId Id { get; }
  }

  public class SolutionExceptionEventArgs : SolutionEventArgs
  {
    public SolutionExceptionEventArgs(Solution solution, Exception exception)
      : base(solution) => Exception = exception;

    public Exception Exception { get; }
  }

  /// <summary>
  /// Represents a solution unique ID.
  /// </summary>
  public readonly struct SolutionId : IEquatable<SolutionId>, IComparable<SolutionId>
  {
    const int CancelledIdTrimThreshold = 2000;
    const int CancelledIdRetainCount = 1000;

    readonly long _counter;

    /// <summary>
    /// Ids come from one static counter shared by all documents, so ids are unique and increase
    /// across the whole process.
    /// </summary>
    static long _staticCounter = 1;
    /// <summary>
    /// Shared by all threads; every access locks this set.
    /// </summary>
    static readonly HashSet<long> _cancelledIds = new();
    public static bool IsCancelled(SolutionId id) => IsCancelled(id._counter);
    public static bool IsCancelled(long sixtyFourBitHash)
    {
      lock (_cancelledIds)
        return _cancelledIds.Contains(sixtyFourBitHash);
    }

    internal static void Cancel(SolutionId id)
    {
      if (!id.IsValid)
        return;
      lock (_cancelledIds)
      {
        _cancelledIds.Add(id._counter);
        // The trim only runs once the set grows past 2000 entries. It keeps the 1000 highest ids,
        // which are also the most recent ones because ids only ever increase.
        if (_cancelledIds.Count > CancelledIdTrimThreshold)
        {
          // The set is copied and sorted because a HashSet has no order. A plain removal could not
          // pick out the oldest entries.
          var ids = _cancelledIds.ToArray();
          Array.Sort(ids);
          _cancelledIds.Clear();
          for (var i = ids.Length - CancelledIdRetainCount; i < ids.Length; i++)
            _cancelledIds.Add(ids[i]);
        }
      }
    }

    /// <summary>
    /// An enumerable that iterates through cancelled ids in reverse.
    /// </summary>
    public static IEnumerable<SolutionId> CancelledIds
    {
      // The set is copied while the lock is held and sorted outside it, so callers can enumerate
      // without blocking Cancel.
      get
      {
        long[]? ids;
        lock (_cancelledIds)
          ids = _cancelledIds.ToArray();
        if(ids is not null)
        {
          Array.Sort(ids);
          for (var i = ids.Length - 1; i >= 0; i--)
            yield return new SolutionId(ids[i]);
        }
      }
    }

    private SolutionId(long id) => _counter = id;

    /// <summary>
    /// A counter of zero is not valid.
    /// </summary>
    public static SolutionId None => new SolutionId(0);

    /// <summary>
    /// The counter starts at 1 and is incremented before it is used, so the first id handed out is
    /// 2.
    /// </summary>
    internal static SolutionId Next => new SolutionId(Interlocked.Add(ref _staticCounter, 1));

    /// <summary>
    /// Like Equals, this compares the raw counters, so two None ids are ==.
    /// </summary>
    public static bool operator ==(SolutionId a, SolutionId b) => a._counter == b._counter;
    public static bool operator !=(SolutionId a, SolutionId b) => a._counter != b._counter;

    public static bool operator <(SolutionId a, SolutionId b) => a._counter < b._counter;
    public static bool operator <=(SolutionId a, SolutionId b) => a._counter <= b._counter;

    public static bool operator >(SolutionId a, SolutionId b) => a._counter > b._counter;
    public static bool operator >=(SolutionId a, SolutionId b) => a._counter >= b._counter;

    /// <summary>
    /// Returns a hash code based on this Id value.
    /// </summary>
    public override int GetHashCode()
    {
      // The high and low halves are combined with OR. Small counters (below 2^32, non-negative)
      // hash to the counter value itself.
      var hi = (int)(_counter >> 32);
      var lo = (int)_counter;

      return hi | lo;
    }

    /// <summary>
    /// Returns a 32-bit hash code for this Id and outputs the full 64-bit counter value.
    /// </summary>
    /// <param name="sixtyFourBitHashCode">The 64-bit counter value of this Id.</param>
    /// <returns>A 32-bit signed integer hash code.</returns>
    public int GetHashCode(out long sixtyFourBitHashCode)
    {
      sixtyFourBitHashCode = _counter;
      return GetHashCode();
    }

    /// <summary>
    /// Converts this Id value to a string.
    /// </summary>
    public override string ToString() => IsValid ? "#" + _counter : "None";

    public override bool Equals(object? obj)
    {
      if (obj is SolutionId id)
        return Equals(id);
      return false;
    }

    public bool Equals(SolutionId other) => _counter.Equals(other._counter);

    public int CompareTo(SolutionId other) => _counter.CompareTo(other._counter);

    /// <summary>
    /// Gets a value indicating whether this Id is valid.
    /// </summary>
    public bool IsValid => _counter > 0;
  }

  public class SolutionRecord
  {
    public SolutionRecord(Solution solution)
    {
      if (solution is null)
        throw new ArgumentNullException(nameof(solution));
      // Only phases that compare at or after Completed are accepted, so a record always describes
      // a run that has finished.
      if (solution.Phase < SolutionPhase.Completed)
        throw new ArgumentException($"{solution.Phase} is not a valid solution culmination state.");

      StartTime = solution.Time;
      EndTime = DateTime.UtcNow;
      // EndTime is clamped so that Duration is never negative.
      if (EndTime < StartTime)
        EndTime = StartTime;
      SolutionId = solution.Id;
      Culmination = solution.Phase;
    }

    public SolutionId SolutionId { get; }

    public DateTime StartTime { get; }
    public DateTime EndTime { get; }
    public TimeSpan Duration => EndTime - StartTime;

    public SolutionPhase Culmination { get; }

    /// <summary>
    /// These three properties are never assigned here, so they always read zero.
    /// </summary>
    public int ExpiredCount { get; }
    public int SolvedCount { get; }
    public int Progress { get; }
  }
}
