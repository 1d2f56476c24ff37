/*
 * Pre-serialises parameters' persistent data into their PersistentDataCache on a background task,
 * so that autosave finds bytes ready. Enqueue adds each parameter at most once while it is pending
 * and starts one worker if none is running; the worker drains the queue and then stops. The job
 * currently being filled is published in _current, which lets PersistentDataCache.TryWrite wait
 * for it through WaitForJob.
 */
using Grasshopper2.Data;
using Grasshopper2.Diagnostics;
using Grasshopper2.Parameters;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper2.Doc
{
  internal static class PersistentDataWarmer
  {
    /// <summary>
    /// Guards _queue, _hashset, _running and _worker; _current is accessed through Volatile
    /// instead.
    /// </summary>
    private static readonly object _lock = new object();
    private static readonly Queue<AbstractParameter> _queue = new Queue<AbstractParameter>();
    /// <summary>
    /// Hashes by object identity, so two distinct parameters are never merged by overridden
    /// equality.
    /// </summary>
    private static readonly HashSet<AbstractParameter> _hashset = new HashSet<AbstractParameter>(new QuickParameterComparer());
    private static Task _worker = Task.FromResult(0);
    private static bool _running;
    private static WarmingJob _current;

    private static readonly TimeSpan SlowWarmingThreshold = TimeSpan.FromMilliseconds(50);

    private sealed class QuickParameterComparer : IEqualityComparer<AbstractParameter>
    {
      public bool Equals(AbstractParameter a, AbstractParameter b) => a == b;
      public int GetHashCode(AbstractParameter parameter) => RuntimeHelpers.GetHashCode(parameter);
    }

    private sealed class WarmingJob
    {
      public WarmingJob(PersistentDataCache cache, ITree tree)
      {
        Cache = cache;
        Tree = tree;
      }

      public ITree Tree { get; }
      public PersistentDataCache Cache { get; }
      public ManualResetEventSlim Done { get; } = new ManualResetEventSlim(false);
    }

    public static void Enqueue(AbstractParameter parameter)
    {
      if (parameter == null || !Settings.CacheAutoSaveData.Value)
        return;

      lock (_lock)
      {
        if (_hashset.Add(parameter))
        {
          _queue.Enqueue(parameter);
        }

        // _running is cleared under the same lock when the queue empties. A concurrent Enqueue
        // either feeds the running worker or starts a new one, so no item is left unprocessed.
        if (!_running)
        {
          _running = true;
          _worker = Task.Run(WarmAll);
        }
      }
    }

    /// <summary>
    /// Returns true only after waiting on a job that matches both cache and tree; otherwise it
    /// returns false at once.
    /// </summary>
    internal static bool WaitForJob(PersistentDataCache cache, ITree tree)
    {
      WarmingJob job = Volatile.Read(ref _current);
      if (job == null || job.Cache != cache || job.Tree != tree)
        return false;

      job.Done.Wait();
      return true;
    }

    /// <summary>
    /// Waits only for the worker that existed at snapshot time; a worker started afterwards is not
    /// awaited.
    /// </summary>
    internal static void WaitForAll()
    {
      Task worker;
      lock (_lock) worker = _worker;
      worker.Wait();
    }

    private static void WarmAll()
    {
      var self = Thread.CurrentThread;
      var priority = self.Priority;
      // The worker runs below normal priority, and the original priority is restored in finally.
      self.Priority = ThreadPriority.BelowNormal;

      var started = DateTime.Now;
      var stopwatch = System.Diagnostics.Stopwatch.StartNew();
      int warmed = 0;
      int skipped = 0;
      long totalWarmed = 0;

      try
      {
        while (true)
        {
          AbstractParameter parameter;
          lock (_lock)
          {
            if (_queue.Count == 0)
            {
              _running = false;
              break;
            }

            parameter = _queue.Dequeue();
            // Removal happens before warming, so a parameter enqueued again during its own warm is
            // queued afresh.
            _hashset.Remove(parameter);
          }

          int bytes = Warm(parameter);
          if (bytes > 0)
          {
            warmed++;
            totalWarmed += bytes;
          }
          else
          {
            skipped++;
          }
        }
      }
      finally
      {
        self.Priority = priority;

        // The run summary is logged only when the whole drain took longer than 50 ms.
        if (stopwatch.Elapsed > SlowWarmingThreshold)
        {
          Logger.Add(
            Level.Info,
            $"Warmed persistent data caches from {started:HH:mm:ss.fff}: {warmed} parameters, " +
            $"{totalWarmed / 1048576.0:0.0} MB in {stopwatch.Elapsed.TotalMilliseconds:0} ms ({skipped} skipped).");
        }
      }
    }

    /// <summary>
    /// Returns the bytes written. It returns 0 when there is no document, caching is off, the tree
    /// is null or empty, the tree is already cached, it holds file paths, or Fill throws.
    /// </summary>
    private static int Warm(AbstractParameter parameter)
    {
      if (parameter.Document == null || !Settings.CacheAutoSaveData.Value)
        return 0;

      ITree tree = parameter.PersistentDataWeak;
      if (tree == null || tree.PathCount == 0)
        return 0;

      PersistentDataCache cache = parameter.PersistentCache;
      if (cache.Holds(tree))
        return 0;

      var job = new WarmingJob(cache, tree);
      Volatile.Write(ref _current, job);
      var stopwatch = System.Diagnostics.Stopwatch.StartNew();
      try
      {
        int incremental = cache.Fill(tree);
        if (stopwatch.Elapsed > SlowWarmingThreshold)
        {
          Logger.Add(Level.Info, $"Warmed '{parameter.DisplayName}': {tree.ItemCount} items, " + $"{incremental / 1024.0:0} KB in {stopwatch.Elapsed.TotalMilliseconds:0} ms.");
        }
        return incremental;
      }
      catch (Exception ex)
      {
        Logger.Add(ex, nameof(PersistentDataWarmer) + "." + nameof(Warm) + "()");
        return 0;
      }
      finally
      {
        // Clearing _current and setting Done in finally means WaitForJob callers are released even
        // when Fill throws.
        Volatile.Write(ref _current, null);
        job.Done.Set();
      }
    }
  }
}
