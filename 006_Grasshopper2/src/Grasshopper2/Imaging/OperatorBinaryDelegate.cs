using System;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Represents a binary map operator where the operation can be handled
  /// by a delegate.
  /// </summary>
  internal class OperatorBinaryDelegate : BinaryMapOperator
  {
    private readonly Func<double, double, double> _mod;

    /// <summary>
    /// Construct a new parallel map operator on two maps.
    /// </summary>
    public OperatorBinaryDelegate(NumberMap first, NumberMap second, Func<double, double, double> modifier) : base(first, second)
    {
      // A null modifier fails at construction rather than on first use.
      _mod = modifier ?? throw new ArgumentNullException(nameof(modifier));
    }

    /// <summary>
    /// Process two columns.
    /// </summary>
    protected override void Process(double[] column, double[] first, double[] second)
    {
      for (int i = 0; i < column.Length; i++)
      {
        // The two input columns are combined cell by cell at the same index, so each must be at
        // least as long as the output column.
        column[i] = _mod.Invoke(first[i], second[i]);
      }
    }
  }
}
