/*
 * Divides the first map by the second pixel by pixel.
 */
namespace Grasshopper2.Imaging;

internal class OperatorDivisionMap : BinaryMapOperator
{
    public OperatorDivisionMap(NumberMap original, NumberMap argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, double[] first, double[] second)
    {
        for (int i = 0; i < column.Length; i++)
        {
            double denominator = second[i];
            // Any zero divisor, negative zero included, gives positive infinity, so -4 / 0 and 0 /
            // 0 both become positive infinity.
            if (denominator.Equals(0d))
            {
                column[i] = double.PositiveInfinity;
                continue;
            }
            column[i] = first[i] / denominator;
        }
    }
}
