/*
 * Takes the natural logarithm of each pixel in place.
 */
using System;

namespace Grasshopper2.Imaging;
internal class OperatorNaturalLogarithm : UnaryMapOperator
{
    public OperatorNaturalLogarithm(NumberMap original) : base(original)
    {
    }

    protected override void Process(double[] column)
    {
        for (int i = 0; i < column.Length; i++)
        {
            double value = column[i];
            // Zero and negative pixels both become negative infinity, where Math.Log would give
            // NaN for negatives. NaN input still yields NaN.
            if (value <= 0.0)
            {
                column[i] = double.NegativeInfinity;
                continue;
            }
            column[i] = Math.Log(value);
        }
    }
}
