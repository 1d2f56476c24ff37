/*
 * Worker for Flip: Process(k) gathers element k of every inner array into a new array, producing
 * row k of the transposed result.
 */
using System.Threading;
using Grasshopper2.Parallel;

namespace Grasshopper2.Extensions
{
  internal class ParallelFlip<T> : ParallelProcess<T[], int>
  {
    private readonly T[][] _array;

    public ParallelFlip(T[][] array)
    {
      _array = array;
    }

    protected override T[] Process(int index, CancellationToken token)
    {
      var result = new T[_array.Length];
      for(int i = 0; i< result.Length; i++)
        result[i] = _array[i][index];

      return result;
    }
  }
}
