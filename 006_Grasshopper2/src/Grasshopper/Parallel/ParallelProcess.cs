/*
 * Runs Process on each element of an array for its side effects and returns nothing. The item
 * count is CountOverride when that is zero or more, otherwise the array length. One item runs
 * directly on the calling thread; more run in sequence or through Parallel.For as
 * RunSingleThreaded selects, with the token passed to CreateOptions and to every Process call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Grasshopper.Parallel
{
    public abstract class ParallelProcess<T1> : AbstractProcess
    {
        public void Perform(T1[] data1)
        {
            Perform(data1, CancellationToken.None);
        }

        public void Perform(T1[] data1, CancellationToken token)
        {
            int n = Math.Max(-1, CountOverride);
            if (n == -1)
                n = data1.Length;

            if (n == 0)
                return;

            if (n == 1)
            {
                Process(data1[0], token);
                return;
            }


            if (RunSingleThreaded)
            {
                for (int i = 0; i < n; i++)
                {
                    token.ThrowIfCancellationRequested();
                    Process(data1[i], token);
                }
            }
            else
            {
                System.Threading.Tasks.Parallel.For(0, n, CreateOptions(token), i =>
                {
                    // Each worker thread drops to below-normal priority before handling its item.
                    Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                    Process(data1[i], token);
                });
            }
        }

        protected abstract void Process(T1 x, CancellationToken token);
    }
}
