using System.Threading;
using Grasshopper2.Parallel;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Represents a parallel data shifting process.
  /// </summary>
  internal class ParallelDownShift : ParallelProcess<double[], double[]>
  {
    /// <summary>
    /// Amount to shift data.
    /// </summary>
    private readonly int _amount;

    /// <summary>
    /// Construct a new parallel data shifting process.
    /// </summary>
    public ParallelDownShift(int amount)
    {
      _amount = amount;
    }

    /// <summary>
    /// Shifts a specified array.
    /// </summary>
    protected override double[] Process(double[] data, CancellationToken token)
    {
      double[] result = new double[data.Length];
      for (int i = 0; i < result.Length; i++)
      {
        // Each output cell reads the cell _amount positions earlier, wrapped into the array, which
        // moves the data toward higher indices. Length 5 and amount 1 give result[0] = data[4] and
        // result[1] = data[0].
        int j = Maths.Wrap(i - _amount, 0, result.Length);
        result[i] = data[j];
      }

      return result;
    }
  }
}
