namespace Grasshopper2.Imaging;

/// <summary>
/// Linear remap of pixel values from the source range onto the target range, e.g. source 0 to 10
/// and target 0 to 1 turns 5 into 0.5.
/// </summary>
internal class OperatorNormalise : UnaryMapOperator
{
    readonly double _source0;
    readonly double _target0;

    readonly double _factor0;
    readonly double _factor1;

    public OperatorNormalise(NumberMap original, double source0, double source1, double target0, double target1) : base(original)
    {
        _source0 = source0;
        _target0 = target0;
        _factor0 = source1 - source0;
        _factor1 = target1 - target0;
        // An empty source range would divide by zero, so its factor becomes 0 and every pixel
        // maps to the middle of the target range.
        if (_factor0.Equals(0.0))
        {
            _factor0 = 0.0;
            _target0 += 0.5 * _factor1;
            return;
        }
        _factor0 = 1.0 / _factor0;
    }

    protected override void Process(double[] column)
    {
        for (int i = 0; i < column.Length; i++)
        {
            double t = (column[i] - _source0) * _factor0;
            column[i] = _target0 + (_factor1 * t);
        }
    }
}
