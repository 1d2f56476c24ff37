/*
 * Runs an abstract Process function over parallel input arrays, in variants with four and with
 * five inputs, and produces one result per index. PerformAsync sets the item count from
 * CountOverride when that is non-negative, otherwise from the longest input. It then splits the
 * indices among up to twice the processor count runs, executed in turn or as thread-pool tasks,
 * with Capture and Release bracketing the work. ProcessRange gives each run a stride over the
 * indices and clamps each input's index to its last element, so shorter inputs repeat their final
 * value. The Perform overloads block on PerformAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Parallel
{
  public abstract class ParallelProcess<TResult, T1, T2, T3, T4> : AbstractProcess
  {
    /// <summary>
    /// Implemented by subclasses; called once per output index, possibly from several threads at
    /// once.
    /// </summary>
    protected abstract TResult Process(T1 data1, T2 data2, T3 data3, T4 data4);
    public TResult[] Perform(T1[] data1, T2[] data2, T3[] data3, T4[] data4)
    {
      // Runs PerformAsync on the thread pool and blocks the caller until it finishes; GetResult
      // rethrows a task's exception directly rather than wrapped in an AggregateException.
      return Task.Run(() => PerformAsync(data1, data2, data3, data4)).GetAwaiter().GetResult();
    }
    public TResult[] Perform(T1[] data1, T2[] data2, T3[] data3, T4[] data4,
      CancellationToken token)
    {
      return Task.Run(() => PerformAsync(data1, data2, data3, data4,
        token)).GetAwaiter().GetResult();
    }
    public Task<TResult[]> PerformAsync(T1[] data1, T2[] data2, T3[] data3, T4[] data4)
    {
      return PerformAsync(data1, data2, data3, data4, CancellationToken.None);
    }
    public async Task<TResult[]> PerformAsync(T1[] data1, T2[] data2, T3[] data3, T4[] data4,
      CancellationToken token)
    {
      var count = CountOverride;
      // A negative CountOverride means the count comes from the inputs: the length of the longest
      // array, with null or empty arrays rejected.
      if(count < 0)
        count = ParallelProcessUtility.DetermineCount(data1, data2, data3, data4);
      // A single item is processed inline on the calling thread, without registering the token or
      // calling Capture and Release.
      if(count == 1)
        return new TResult[] { Process(data1[0], data2[0], data3[0], data4[0]) };
      AddToken(token);
      // For example, 8 processors and 100 items give 16 runs, while 5 items give 5 runs.
      var runs = ParallelProcessUtility.DetermineRuns(count);
      var result = new TResult[count];
      // Release sits in finally, so it runs even when processing throws or a task is cancelled.
      Capture();
      try
      {
        if(RunSynchronous)
        {
          // Runs executed in sequence still use the strided order, so each index from 0 to count-1
          // is covered exactly once.
          for(var index0 = 0; index0 < runs; index0++)
            ProcessRange(index0, count, runs, result, data1, data2, data3, data4);
        }
        else
        {
          var tasks = new Task[runs];
          for(var index0 = 0; index0 < runs; index0++)
          {
            // A per-iteration copy, so each lambda captures its own run index.
            var pindex0 = index0;
            // Runs write to disjoint slots of result, so no lock is taken. If the token is already
            // cancelled, Task.Run does not start the task and WhenAll throws on cancellation.
            tasks[index0] = Task.Run(() =>
              ProcessRange(pindex0, count, runs, result, data1, data2, data3, data4), token);
          }
          await Task.WhenAll(tasks);
        }
      }
      finally
      {
        Release();
      }
      return result;
    }
    private void ProcessRange(int index0, int index1, int step, TResult[] result, T1[] data1, T2[] data2, T3[] data3, T4[] data4)
    {
      var limit1 = data1.Length - 1;
      var limit2 = data2.Length - 1;
      var limit3 = data3.Length - 1;
      var limit4 = data4.Length - 1;

      // Run index0 handles index0, index0+step, and so on; with count 10 and 4 runs, run 1 handles
      // 1, 5 and 9.
      for(var index = index0; index < index1; index += step)
      {
        // Stops this run once cancellation is seen; the slots it skipped keep their default value.
        if(Cancelled)
          return;
        var i1 = index;
        // Clamping repeats a shorter input's last element: with data1 of length 3 and count 5,
        // indices 3 and 4 both use data1[2].
        if(i1 > limit1)
          i1 = limit1;
        var i2 = index;
        if(i2 > limit2)
          i2 = limit2;
        var i3 = index;
        if(i3 > limit3)
          i3 = limit3;
        var i4 = index;
        if(i4 > limit4)
          i4 = limit4;
        result[index] = Process(data1[i1], data2[i2], data3[i3], data4[i4]);
      }
    }
  }

  /// <summary>
  /// Follows the same algorithm as the four-input class, with a fifth input array added.
  /// </summary>
  public abstract class ParallelProcess<TResult, T1, T2, T3, T4, T5> : AbstractProcess
  {
    protected abstract TResult Process(T1 data1, T2 data2, T3 data3, T4 data4, T5 data5);
    public TResult[] Perform(T1[] data1, T2[] data2, T3[] data3, T4[] data4, T5[] data5)
    {
      return Task.Run(() => PerformAsync(data1, data2, data3, data4, data5)).GetAwaiter().GetResult();
    }
    public TResult[] Perform(T1[] data1, T2[] data2, T3[] data3, T4[] data4, T5[] data5,
      CancellationToken token)
    {
      return Task.Run(() => PerformAsync(data1, data2, data3, data4, data5,
        token)).GetAwaiter().GetResult();
    }
    public Task<TResult[]> PerformAsync(T1[] data1, T2[] data2, T3[] data3, T4[] data4, T5[] data5)
    {
      return PerformAsync(data1, data2, data3, data4, data5, CancellationToken.None);
    }
    public async Task<TResult[]> PerformAsync(T1[] data1, T2[] data2, T3[] data3, T4[] data4, T5[] data5,
      CancellationToken token)
    {
      var count = CountOverride;
      if(count < 0)
        count = ParallelProcessUtility.DetermineCount(data1, data2, data3, data4, data5);
      if(count == 1)
        return new TResult[] { Process(data1[0], data2[0], data3[0], data4[0], data5[0]) };
      AddToken(token);
      var runs = ParallelProcessUtility.DetermineRuns(count);
      var result = new TResult[count];
      Capture();
      try
      {
        if(RunSynchronous)
        {
          for(var index0 = 0; index0 < runs; index0++)
            ProcessRange(index0, count, runs, result, data1, data2, data3, data4, data5);
        }
        else
        {
          var tasks = new Task[runs];
          for(var index0 = 0; index0 < runs; index0++)
          {
            var pindex0 = index0;
            tasks[index0] = Task.Run(() =>
              ProcessRange(pindex0, count, runs, result, data1, data2, data3, data4, data5), token);
          }
          await Task.WhenAll(tasks);
        }
      }
      finally
      {
        Release();
      }
      return result;
    }
    private void ProcessRange(int index0, int index1, int step, TResult[] result, T1[] data1, T2[] data2, T3[] data3, T4[] data4, T5[] data5)
    {
      var limit1 = data1.Length - 1;
      var limit2 = data2.Length - 1;
      var limit3 = data3.Length - 1;
      var limit4 = data4.Length - 1;
      var limit5 = data5.Length - 1;

      for(var index = index0; index < index1; index += step)
      {
        if(Cancelled)
          return;
        var i1 = index;
        if(i1 > limit1)
          i1 = limit1;
        var i2 = index;
        if(i2 > limit2)
          i2 = limit2;
        var i3 = index;
        if(i3 > limit3)
          i3 = limit3;
        var i4 = index;
        if(i4 > limit4)
          i4 = limit4;
        var i5 = index;
        if(i5 > limit5)
          i5 = limit5;
        result[index] = Process(data1[i1], data2[i2], data3[i3], data4[i4], data5[i5]);
      }
    }
  }

  abstract class ParallelProcessUtility
  {
    internal static readonly int ProcessorCount = Environment.ProcessorCount;
    /// <summary>
    /// Returns the length of the longest array and throws on any null or zero-length array; lengths
    /// 3, 5 and 1 give 5.
    /// </summary>
    internal static int DetermineCount(params Array[] arrays)
    {
      var result = 0;
      foreach(var array in arrays)
      {
        if(array == null)
          throw new ArgumentNullException("Input array is null");
        var count = array.Length;
        if(count == 0)
          throw new ArgumentException("Input array is empty");
        result = Math.Max(result, count);
      }
      return result;
    }
    /// <summary>
    /// Caps the number of runs at twice the processor count and never above the number of items.
    /// </summary>
    internal static int DetermineRuns(int dataCount)
    {
      return Math.Min(ProcessorCount * 2, dataCount);
    }
  }
}
