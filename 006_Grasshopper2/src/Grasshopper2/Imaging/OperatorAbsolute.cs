/*
 * Replaces each pixel with its absolute value, in place in the operator's array; NaN stays NaN.
 */
using System;

namespace Grasshopper2.Imaging;
internal class OperatorAbsolute : UnaryMapOperator
{
    public OperatorAbsolute(NumberMap original) : base(original)
    {
    }

    protected override void Process(double[] column)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = Math.Abs(column[i]);
        }
    }
}
