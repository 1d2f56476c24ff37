/*
 * Takes the square root of each pixel in place; negative pixels become NaN and negative zero stays
 * negative zero.
 */
using System;

namespace Grasshopper2.Imaging;
internal class OperatorRoot : UnaryMapOperator
{
    public OperatorRoot(NumberMap original) : base(original)
    {
    }

    protected override void Process(double[] column)
    {
        for (int i = 0; i < column.Length; i++)
        {
            double value = column[i];
            if (value < 0) { column[i] = double.NaN; }
            else { column[i] = Math.Sqrt(value); }
        }
    }
}
