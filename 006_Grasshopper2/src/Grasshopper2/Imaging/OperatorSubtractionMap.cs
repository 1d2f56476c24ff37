/*
 * Subtracts the second map from the first pixel by pixel; infinity minus infinity gives NaN.
 */
namespace Grasshopper2.Imaging;

internal class OperatorSubtractionMap : BinaryMapOperator
{
    public OperatorSubtractionMap(NumberMap original, NumberMap argument) : base(original, argument)
    {
        original.ThrowOnSizeDiscrepancy(argument);
    }

    protected override void Process(double[] column, double[] first, double[] second)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = first[i] - second[i];
        }
    }
}
