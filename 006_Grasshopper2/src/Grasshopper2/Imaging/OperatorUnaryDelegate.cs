using System;

namespace Grasshopper2.Imaging
{
  /// <summary>
  /// Represents a unary map operator where the operation can be handled
  /// by a delegate.
  /// </summary>
  internal class OperatorUnaryDelegate : UnaryMapOperator
  {
    private readonly Func<double, double> _mod;

    /// <summary>
    /// Construct a new parallel map operator on one map.
    /// </summary>
    public OperatorUnaryDelegate(NumberMap original, Func<double, double> modifier) : base(original)
    {
      // A null modifier fails at construction rather than on first use.
      _mod = modifier ?? throw new ArgumentNullException(nameof(modifier));
    }

    /// <summary>
    /// Process a single column.
    /// </summary>
    protected override void Process(double[] column)
    {
      for (int i = 0; i < column.Length; i++)
      {
        // This works in place: column already holds the source values, and each is replaced by the
        // delegate's result.
        column[i] = _mod.Invoke(column[i]);
      }
    }
  }
}
