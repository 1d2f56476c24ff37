/*
 * Maps an overridden Process over an array and writes each result to the slot matching its input
 * index. Work runs one item at a time or through Parallel.For, depending on RunSingleThreaded. The
 * count is CountOverride when that is zero or more, otherwise the array length, and zero or one
 * item skips the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Parallel
{
    public abstract class ParallelProcess<TResult, T1> : AbstractProcess
    {
        public TResult[] Perform(T1[] data1)
        {
            return Perform(data1, CancellationToken.None);
        }

        public TResult[] Perform(T1[] data1, CancellationToken token)
        {
            // Math.Max folds every negative override into -1, which means the array length is
            // used.
            int n = Math.Max(-1, CountOverride);
            if (n == -1)
                n = data1.Length;

            if (n == 0)
                return new TResult[0];

            if (n == 1)
                return new[] { Process(data1[0], token) };

            var result = new TResult[n];

            if (RunSingleThreaded)
            {
                for (int i = 0; i < n; i++)
                {
                    token.ThrowIfCancellationRequested();
                    result[i] = Process(data1[i], token);
                }
            }
            else
            {
                // Each iteration writes only result[i], so workers never share a slot and need no
                // lock.
                System.Threading.Tasks.Parallel.For(0, n, CreateOptions(token), i =>
                {
                    Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                    result[i] = Process(data1[i], token);
                });
            }

            return result;
        }

        protected abstract TResult Process(T1 data, CancellationToken token);
    }
}
