/*
 * Adapts a Func<int, T> to ParallelProcess, so FromFunc can compute each element by calling it
 * with its index.
 */
using System;
using System.Threading;
using Grasshopper2.Parallel;

namespace Grasshopper2.Extensions
{
  internal sealed class ArrayPopulator<T> : ParallelProcess<T, int>
  {
    private readonly Func<int, T> _method;

    public ArrayPopulator(Func<int, T> method)
    {
      _method = method;
    }

    protected override T Process(int index, CancellationToken token)
    {
      return _method(index);
    }
  }
}
