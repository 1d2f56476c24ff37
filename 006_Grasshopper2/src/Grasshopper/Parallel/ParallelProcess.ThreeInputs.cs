/*
 * Runs Process over three arrays matched by index and collects one result per index. Once a
 * shorter array runs out, its last element is reused. The count is CountOverride when that is zero
 * or more, otherwise the longest length. Any empty array gives an empty result; otherwise
 * RunSingleThreaded chooses between a loop and Parallel.For.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Parallel
{
    public abstract class ParallelProcess<TResult, T1, T2, T3> : AbstractProcess
    {
        public TResult[] Perform(T1[] data1, T2[] data2, T3[] data3)
        {
            return Perform(data1, data2, data3, CancellationToken.None);
        }

        public TResult[] Perform(T1[] data1, T2[] data2, T3[] data3, CancellationToken token)
        {
            int pos1 = data1.Length;
            // The max values are the last valid indices, and Math.Min(i, max) clamps to them; with
            // lengths 3, 1 and 5, index 4 reads data1[2], data2[0] and data3[4].
            int max1 = pos1 - 1;
            int pos2 = data2.Length;
            int max2 = pos2 - 1;
            int pos3 = data3.Length;
            int max3 = pos3 - 1;

            // This is checked before CountOverride, so an empty input gives an empty result even
            // when an override asks for items.
            if (pos1 == 0 || pos2 == 0 || pos3 == 0)
                return new TResult[0];

            int n = Math.Max(-1, CountOverride);
            if (n == -1)
                n = Maths.Max(pos1, pos2, pos3);

            if (n == 0)
                return new TResult[0];

            // A single item runs on the calling thread, without the per-item cancellation check of
            // the loop.
            if (n == 1)
                return new[] { Process(data1[0], data2[0], data3[0], token) };

            var result = new TResult[n];

            if (RunSingleThreaded)
            {
                for (int i = 0; i < n; i++)
                {
                    token.ThrowIfCancellationRequested();
                    result[i] = Process(data1[Math.Min(i, max1)], data2[Math.Min(i, max2)], data3[Math.Min(i, max3)],
                        token);
                }
            }
            else
            {
                System.Threading.Tasks.Parallel.For(0, n, CreateOptions(token), i =>
                {
                    Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                    result[i] = Process(data1[Math.Min(i, max1)],
                        data2[Math.Min(i, max2)],
                        data3[Math.Min(i, max3)],
                        token);
                });
            }

            return result;
        }

        protected abstract TResult Process(T1 data1, T2 data2, T3 data3, CancellationToken token);
    }
}
