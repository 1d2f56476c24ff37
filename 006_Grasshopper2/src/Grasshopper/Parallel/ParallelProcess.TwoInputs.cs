/*
 * Runs Process per index over data1 and data2, with the shorter array repeating its last element,
 * and stores results by index. An empty array gives an empty result. The count is CountOverride
 * when that is zero or more, otherwise the longer length. RunSingleThreaded chooses a sequential
 * loop with a cancellation check per item, or Parallel.For.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Parallel
{
    public abstract class ParallelProcess<TResult, T1, T2> : AbstractProcess
    {
        public TResult[] Perform(T1[] data1, T2[] data2)
        {
            return Perform(data1, data2, CancellationToken.None);
        }

        public TResult[] Perform(T1[] data1, T2[] data2, CancellationToken token)
        {
            int pos1 = data1.Length;
            // Clamping with Math.Min against these last indices pairs lengths 4 and 2 as (0,0),
            // (1,1), (2,1), (3,1).
            int max1 = pos1 - 1;
            int pos2 = data2.Length;
            int max2 = pos2 - 1;

            if (pos1 == 0 || pos2 == 0)
                return new TResult[0];

            int n = Math.Max(-1, CountOverride);
            if (n == -1)
                n = Maths.Max(pos1, pos2);

            if (n == 0)
                return new TResult[0];

            if (n == 1)
                return new[] { Process(data1[0], data2[0], token) };

            var result = new TResult[n];

            if (RunSingleThreaded)
            {
                for (int i = 0; i < n; i++)
                {
                    // Checked before every item, so cancellation takes effect between items, and
                    // inside one only if Process checks the token itself.
                    token.ThrowIfCancellationRequested();
                    result[i] = Process(data1[Math.Min(i, max1)], data2[Math.Min(i, max2)], token);
                }
            }
            else
            {
                System.Threading.Tasks.Parallel.For(0, n, CreateOptions(token), i =>
                {
                    Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                    result[i] = Process(data1[Math.Min(i, max1)], data2[Math.Min(i, max2)], token);
                });
            }

            return result;
        }

        protected abstract TResult Process(T1 data1, T2 data2, CancellationToken token);
    }
}
