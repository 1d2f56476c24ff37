/*
 * Raises e to each pixel in place; pixels above about 709.78 overflow to positive infinity.
 */
using System;

namespace Grasshopper2.Imaging;
internal class OperatorExponent : UnaryMapOperator
{
    public OperatorExponent(NumberMap original) : base(original)
    {
    }

    protected override void Process(double[] column)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = Math.Exp(column[i]);
        }
    }
}
