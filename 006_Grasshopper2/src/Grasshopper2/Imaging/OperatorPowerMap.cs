/*
 * Raises each pixel of the first map to the power in the second; a negative base with a fractional
 * exponent gives NaN.
 */
using System;

namespace Grasshopper2.Imaging;
internal class OperatorPowerMap : BinaryMapOperator
{
    public OperatorPowerMap(NumberMap first, NumberMap second) : base(first, second)
    {
    }

    protected override void Process(double[] column, double[] first, double[] second)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = Math.Pow(first[i], second[i]);
        }
    }
}
