/*
 * Rounds each pixel to the given number of decimals with ties away from zero, so 2.5 becomes 3 and
 * -2.5 becomes -3.
 */
using System;

namespace Grasshopper2.Imaging;
internal class OperatorRoundDigits : UnaryMapOperatorWithArgument<int>
{
    public OperatorRoundDigits(NumberMap original, int argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, int argument)
    {
        for (int i = 0; i < column.Length; i++)
        {
            // Math.Round throws for a digit count outside 0 to 15.
            column[i] = Math.Round(column[i], argument, MidpointRounding.AwayFromZero);
        }
    }
}
