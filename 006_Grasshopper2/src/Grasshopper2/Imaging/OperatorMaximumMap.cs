/*
 * Keeps the larger of the two pixels at each position; Math.Max returns NaN if either pixel is
 * NaN.
 */
using System;

namespace Grasshopper2.Imaging;

internal class OperatorMaximumMap : BinaryMapOperator
{
    public OperatorMaximumMap(NumberMap original, NumberMap argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, double[] first, double[] second)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = Math.Max(first[i], second[i]);
        }
    }
}
