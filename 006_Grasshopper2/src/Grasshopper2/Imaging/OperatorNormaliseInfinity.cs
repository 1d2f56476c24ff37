/*
 * Reduces a map to three values: negative infinity becomes lower, positive infinity becomes upper,
 * and every other pixel, NaN included, becomes the midpoint.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;

namespace Grasshopper2.Imaging;
internal class OperatorNormaliseInfinity : UnaryMapOperatorWithArgument<(double lower, double upper, double middle)>
{
    /// <summary>
    /// The midpoint is computed once here; lower 0 and upper 1 give 0.5.
    /// </summary>
    public OperatorNormaliseInfinity(NumberMap original, double lower, double upper) :
        base(original, (lower, upper, 0.5 * lower + 0.5 * upper))
    {
    }

    protected override void Process(double[] column, (double lower, double upper, double middle) argument)
    {
        for (int i = 0; i < column.Length; i++)
        {
            if (double.IsNegativeInfinity(column[i])) { column[i] = argument.lower; continue; }
            if (double.IsPositiveInfinity(column[i])) { column[i] = argument.upper; continue; }

            column[i] = argument.middle;
        }
    }
}
