/*
 * Takes the logarithm of each pixel in the base given as the argument, so 8 in base 2 becomes 3.
 */
using System;

namespace Grasshopper2.Imaging;
internal class OperatorBaseNLogarithm : UnaryMapOperatorWithArgument<double>
{
    public OperatorBaseNLogarithm(NumberMap original, double argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, double argument)
    {
        for (int i = 0; i < column.Length; i++)
        {
            double value = column[i];
            // Non-positive pixels become negative infinity. Math.Log returns NaN for a base of 1
            // or a base below zero.
            if (value <= 0.0)
            {
                column[i] = double.NegativeInfinity;
                continue;
            }
            column[i] = Math.Log(value, argument);
        }
    }
}
