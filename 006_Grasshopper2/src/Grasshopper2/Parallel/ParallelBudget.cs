using System;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Parallel;

/// <summary>
/// Drop-in replacements for the common parallel loops that
/// split the principal-thread budget across concurrently running loops.
/// Every thread running a loop body carries its share in a
/// thread-local, so nested loops only spawn threads while share is
/// available. The scheduling priority of the threads running a loop body
/// is dropped to below normal for the duration.
/// </summary>
public static class ParallelBudget
{
  /// <summary>
  /// Zero means the thread is outside any budgeted loop; Available then falls back to the global
  /// setting.
  /// </summary>
  [ThreadStatic] private static int _share;

  /// <summary>
  /// The amount of principal threads usable from the current thread,
  /// including the current thread itself. Outside any loop this is the
  /// global thread count.
  /// </summary>
  internal static int Available => _share > 0 ? _share : Math.Max(1, Settings.ThreadCount);

  public static void For(int fromInclusive, int toExclusive,
    CancellationToken token, Action<int> body)
  {
    int budget = Available;
    For(fromInclusive, toExclusive, budget, budget, token, body);
  }

  public static void For(int fromInclusive, int toExclusive,
    int maxDegree, int budget, CancellationToken token, Action<int> body)
  {
    int count = toExclusive - fromInclusive;
    if (count <= 0)
      return;

    budget = Math.Max(1, budget);
    // The degree never exceeds the item count, so there are no idle workers holding share.
    int degree = Math.Min(Math.Min(maxDegree, budget), count);
    if (degree <= 1)
    {
      // Run on this thread, but still hand the full budget down to
      // whatever gets snapped in while the body executes.
      int outerShare = _share;
      // Runs on the calling thread but hands the full budget to nested loops, so a single-item
      // outer loop does not starve the work inside it.
      _share = budget;
      try
      {
        for (int i = fromInclusive; i < toExclusive; i++)
        {
          token.ThrowIfCancellationRequested();
          body(i);
        }
      }
      finally
      {
        // Restores the enclosing share even if the body throws, so the thread keeps its outer
        // budget afterwards.
        _share = outerShare;
      }
      return;
    }

    int share = Math.Max(1, budget / degree);
    // Each worker thread carries budget / degree as its share, so a nested loop inside the body
    // splits only that share. With a budget of 8 and 3 items the degree is 3, so each gets 8 / 3 =
    // 2.
    System.Threading.Tasks.Parallel.For(fromInclusive, toExclusive, CreateOptions(degree, token),
      () => Scope.Enter(share),
      (i, _, scope) =>
      {
        body(i);
        return scope;
      },
      scope => scope.Exit());
  }

  public static void For<TLocal>(int fromInclusive, int toExclusive, CancellationToken token,
    Func<TLocal> localInit, Func<int, TLocal, TLocal> body, Action<TLocal> localFinally)
  {
    int count = toExclusive - fromInclusive;
    if (count <= 0)
      return;

    int budget = Available;
    int degree = Math.Min(budget, count);
    if (degree <= 1)
    {
      var local = localInit();
      try
      {
        for (int i = fromInclusive; i < toExclusive; i++)
        {
          token.ThrowIfCancellationRequested();
          local = body(i, local);
        }
      }
      finally
      {
        localFinally(local);
      }
      return;
    }

    int share = Math.Max(1, budget / degree);
    System.Threading.Tasks.Parallel.For(fromInclusive, toExclusive, CreateOptions(degree, token),
      () =>
      {
        var local = localInit();
        return (Scope.Enter(share), local);
      },
      (i, _, state) => (state.Item1, body(i, state.Item2)),
      state =>
      {
        // The scope is exited in a finally, so a throwing localFinally still restores the share
        // and thread priority.
        try
        {
          localFinally(state.Item2);
        }
        finally
        {
          state.Item1.Exit();
        }
      });
  }

  private static ParallelOptions CreateOptions(int degree, CancellationToken token)
  {
    var options = new ParallelOptions { MaxDegreeOfParallelism = degree };
    if (token.CanBeCanceled)
      options.CancellationToken = token;

    return options;
  }

  private readonly struct Scope
  {
    private readonly int _outerShare;
    private readonly ThreadPriority _outerPriority;

    private Scope(int outerShare, ThreadPriority outerPriority)
    {
      _outerShare = outerShare;
      _outerPriority = outerPriority;
    }

    internal static Scope Enter(int share)
    {
      var thread = Thread.CurrentThread;
      // Keeps the thread's previous share and priority so that Exit can restore them. Pool threads
      // are reused, so skipping this would leak a share or a lowered priority into unrelated work.
      var scope = new Scope(_share, thread.Priority);
      _share = share;
      thread.Priority = ThreadPriority.BelowNormal;
      return scope;
    }

    internal void Exit()
    {
      _share = _outerShare;
      Thread.CurrentThread.Priority = _outerPriority;
    }
  }
}
