/*
 * Applies a function to each list element in parallel and returns the results in input order,
 * optionally flattening enumerable results into one list. Both entry points run the first element
 * on the calling thread, then split the remaining elements into one contiguous range per
 * processor. Run also caps the thread pool's worker count while any Run is active, sharing a
 * counter and the saved limits across concurrent calls under one lock. It waits for the workers on
 * a Status monitor and rethrows collected worker exceptions as a single AggregateException.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Threading;

namespace RhinoCodePlatform.PriviZa.Languages.GH1
{
  public static class Grasshopper1ScriptHelpers
  {
    /// <summary>
    /// Null or empty input returns null. Worker w covers indices from Count*w/P up to, but not
    /// including, Count*(w+1)/P, with 0 raised to 1; 10 items on 4 processors give the ranges 1–2,
    /// 2–5, 5–7 and 7–10.
    /// </summary>
    public static IEnumerable<object> RunOld(Func<object, object> function, IList<object> data, bool flatten)
    {
      if (null == data || data.Count < 1)
        return null;

      var rc = new object[data.Count];
      rc[0] = function(data[0]);

      if (data.Count > 1)
      {
        var degreeOfParallelism = Environment.ProcessorCount;

        System.Threading.Tasks.Parallel.For(0, degreeOfParallelism, (workerId) =>
        {
          var min = (data.Count * workerId) / degreeOfParallelism;
          if (min == 0)
            min = 1;

          var max = (data.Count * (workerId + 1)) / degreeOfParallelism;

          for (var i = min; i < max; i++)
          {
            rc[i] = function(data[i]);
          }
        });
      }

      if (!flatten)
        return rc;

      var resultList = new List<object>();
      for (int i = 0; i < rc.Length; i++)
      {
        var obj = rc[i];
        if (null == obj)
          continue;
        // Null results are dropped and any IEnumerable result is spliced in item by item; a string
        // result is therefore added as its characters.
        var collection = obj as System.Collections.IEnumerable;
        if (null == collection)
          resultList.Add(obj);
        else
        {
          foreach (var item in collection)
            resultList.Add(item);
        }
      }

      return resultList;
    }

    /// <summary>
    /// Same split as RunOld. The first active call saves the pool limits and caps worker threads at
    /// ProcessorCount + 1, and the last call to finish restores them. An exception from the first
    /// element propagates before any limit changes.
    /// </summary>
    public static IEnumerable<object> Run(Func<object, object> function, IList<object> data, bool flatten)
    {
      if (null == data || data.Count < 1)
        return null;

      var rc = new object[data.Count];
      rc[0] = function(data[0]);

      if (data.Count > 1)
      {
        lock (s_maxThreadsLock)
        {
          if (s_activeRuns++ == 0)
          {
            ThreadPool.GetMaxThreads(out s_savedMaxWorker, out s_savedMaxCompletionPort);
            ThreadPool.SetMaxThreads(Environment.ProcessorCount + 1, s_savedMaxCompletionPort);
          }
        }

        var status = new Status();
        var degreeOfParallelism = Environment.ProcessorCount;
        var errors = new ConcurrentBag<Exception>();

        for (int i = 0; i < degreeOfParallelism; i++)
        {
          ThreadPool.UnsafeQueueUserWorkItem((state) =>
          {
            try
            {
              var workerId = (int)state;

              var min = (data.Count * workerId) / degreeOfParallelism;
              var max = (data.Count * (workerId + 1)) / degreeOfParallelism;
              // Worker 0 would otherwise start at index 0, which was already computed on the
              // calling thread.
              if (min == 0) min = 1; // The first item is already done.
              for (var j = min; j < max; j++)
                rc[j] = function(data[j]);
            }
            catch (Exception e)
            {
              errors.Add(e);
            }
            finally
            {
              // Each worker counts itself as done even after a failure, so the waiting caller is
              // still released. A failed worker leaves its remaining slots null.
              if (Interlocked.Increment(ref status.Done) == degreeOfParallelism)
              {
                lock (status)
                  Monitor.Pulse(status);
              }
            }
          }, i);
        }

        lock (status)
        {
          // Done is rechecked under the same lock that guards the pulse, so a pulse sent before
          // Wait starts cannot be lost.
          while (Interlocked.CompareExchange(ref status.Done, 0, 0) != degreeOfParallelism)
            Monitor.Wait(status);
        }
        lock (s_maxThreadsLock)
        {
          if (--s_activeRuns == 0)
            ThreadPool.SetMaxThreads(s_savedMaxWorker, s_savedMaxCompletionPort);
        }

        if (errors.Count > 0)
        {
          throw new AggregateException("In parallel threads, " + errors.Count.ToString() +
            $" errors occurred. See the InnerExceptions property. First message is: '{errors.First().Message}'.", errors);
        }
      }

      if (!flatten)
        return rc;

      var resultList = new List<object>();
      for (int i = 0; i < rc.Length; i++)
      {
        var obj = rc[i];
        if (null == obj)
          continue;
        var collection = obj as System.Collections.IEnumerable;
        if (null == collection)
          resultList.Add(obj);
        else
        {
          foreach (var item in collection)
            resultList.Add(item);
        }
      }

      return resultList;
    }

    /// <summary>
    /// Serves both as the completion counter and as the monitor object that the caller waits on.
    /// </summary>
    private class Status
    {
      public volatile int Done = 0;
    }

    private static readonly object s_maxThreadsLock = new object();
    /// <summary>
    /// Counts Run calls currently in parallel sections across all threads; the saved limits below
    /// are valid only while it is above zero.
    /// </summary>
    private static int s_activeRuns;
    private static int s_savedMaxWorker;
    private static int s_savedMaxCompletionPort;
  }
}
