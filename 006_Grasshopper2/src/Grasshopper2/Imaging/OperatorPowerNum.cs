/*
 * Raises every pixel to a fixed power in place, so 0.5 gives square roots; -8 to the power 1/3
 * gives NaN.
 */
using System;

namespace Grasshopper2.Imaging;
internal class OperatorPowerNum : UnaryMapOperatorWithArgument<double>
{
    public OperatorPowerNum(NumberMap original, double argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, double argument)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = Math.Pow(column[i], argument);
        }
    }
}
