/*
 * Clips every pixel in place into a fixed range.
 */
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Imaging;
internal class OperatorClipNum : UnaryMapOperatorWithArgument<(double, double)>
{
    /// <summary>
    /// The bounds are ordered here, so a range of (3, 1) becomes (1, 3) and a pixel of 4 becomes 3.
    /// </summary>
    public OperatorClipNum(NumberMap original, (double, double) range) :
        base(original, (Math.Min(range.Item1, range.Item2), Math.Max(range.Item1, range.Item2)))
    {
    }

    protected override void Process(double[] column, (double, double) argument)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = column[i].Clip(argument.Item1, argument.Item2);
        }
    }
}
