/*
 * Multiplies two equally sized maps pixel by pixel, so a map of 0s and 1s keeps or blanks pixels;
 * zero times infinity gives NaN.
 */
namespace Grasshopper2.Imaging;

internal class OperatorMultiplicationMap : BinaryMapOperator
{
    public OperatorMultiplicationMap(NumberMap original, NumberMap argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, double[] first, double[] second)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = first[i] * second[i];
        }
    }
}
