/*
 * Base classes that run an abstract Process once per index, over one, two or three input arrays,
 * through ParallelBudget.For with the Threads and Budget settings from AbstractProcess. The run
 * count comes from the input lengths unless CountOverride sets it. An index past the end of a
 * shorter array reuses that array's last item. A single run calls Process directly on the calling
 * thread, and empty input returns at once before CountOverride is read.
 */
using System;
using System.Threading;

namespace Grasshopper2.Parallel
{
  public abstract class ParallelProcess<T1> : AbstractProcess
  {
    protected abstract void Process(T1 x, CancellationToken token);
    
    public void Perform(T1[] data1) => Perform(data1, CancellationToken.None);
    public void Perform(T1[] data1, CancellationToken token)
    {
      if (data1.Length == 0)
        return;

      // Math.Max clamps every negative override to -1, which means use the data length; 0 skips
      // all work and a positive value sets the run count.
      int times = Math.Max(-1, CountOverride);
      if (times == -1)
        times = data1.Length;

      if (times == 0)
        return;

      if (times == 1)
        Process(data1[0], token);

      else
        ParallelBudget.For(0, times, Threads, Budget, token, (i) => Process(data1[Math.Min(i, data1.Length - 1)], token));
    }
  }
  public abstract class ParallelProcess<TResult, T1> : AbstractProcess
  {
    protected abstract TResult Process(T1 data, CancellationToken token);

    public TResult[] Perform(T1[] data1) => Perform(data1, CancellationToken.None);
    public TResult[] Perform(T1[] data1, CancellationToken token)
    {
      if (data1.Length == 0)
        return new TResult[0];

      int times = Math.Max(-1, CountOverride);
      if (times == -1)
        times = data1.Length;

      if (times == 0)
        return new TResult[0];

      if (times == 1)
        return new[]
        {
          Process(data1[0], token),
        };

      var result = new TResult[times];
      // Each iteration writes only its own slot, so the result order matches the index order
      // whatever order the threads finish in.
      ParallelBudget.For(0, times, Threads, Budget, token, (i) => result[i] = Process(data1[Math.Min(i, data1.Length - 1)], token));
      return result;
    }
  }
  public abstract class ParallelProcess<TResult, T1, T2> : AbstractProcess
  {
    protected abstract TResult Process(T1 data1, T2 data2, CancellationToken token);

    public TResult[] Perform(T1[] data1, T2[] data2) => Perform(data1, data2, CancellationToken.None);
    public TResult[] Perform(T1[] data1, T2[] data2, CancellationToken token)
    {
      var max1 = data1.Length;
      var max2 = data2.Length;

      if (max1 == 0 || max2 == 0)
        return new TResult[0];

      int times = Math.Max(-1, CountOverride);
      // The count defaults to Maths.Max of the lengths, and the clamped indices below stretch each
      // shorter array by repeating its last item.
      if (times == -1)
        times = Maths.Max(max1, max2);

      if (times == 0)
        return new TResult[0];

      if (times == 1)
        return new[]
        {
          Process(data1[0], data2[0], token),
        };

      // The lengths become last valid indices here. Example: lengths 3 and 1 give pairs (d1[0],
      // d2[0]), (d1[1], d2[0]) and (d1[2], d2[0]).
      max1--;
      max2--;

      var result = new TResult[times];
      ParallelBudget.For(0, times, Threads, Budget, token, (i) => result[i] = 
      Process(
        data1[Math.Min(i, max1)],
        data2[Math.Min(i, max2)], token));

      return result;
    }
  }
  public abstract class ParallelProcess<TResult, T1, T2, T3> : AbstractProcess
  {
    protected abstract TResult Process(T1 data1, T2 data2, T3 data3, CancellationToken token);

    public TResult[] Perform(T1[] data1, T2[] data2, T3[] data3) => Perform(data1, data2, data3, CancellationToken.None);
    public TResult[] Perform(T1[] data1, T2[] data2, T3[] data3, CancellationToken token)
    {
      var max1 = data1.Length;
      var max2 = data2.Length;
      var max3 = data3.Length;

      if (max1 == 0 || max2 == 0 || max3 == 0)
        return new TResult[0];

      int times = Math.Max(-1, CountOverride);
      if (times == -1)
        times = Maths.Max(max1, max2, max3);

      if (times == 0)
        return new TResult[0];

      if (times == 1)
        return new[]
        {
          Process(data1[0], data2[0], data3[0], token),
        };

      // As in the two-input version, each of the three arrays is read at min(i, last index), so
      // any array shorter than the count keeps supplying its last element.
      max1--;
      max2--;
      max3--;

      var result = new TResult[times];
      ParallelBudget.For(0, times, Threads, Budget, token, (i) => result[i] =
      Process(
        data1[Math.Min(i, max1)],
        data2[Math.Min(i, max2)],
        data3[Math.Min(i, max3)], token));

      return result;
    }
  }
}
