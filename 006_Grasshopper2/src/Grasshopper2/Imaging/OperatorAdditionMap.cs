/*
 * Adds two equally sized maps pixel by pixel; an infinity plus the opposite infinity gives NaN.
 */
namespace Grasshopper2.Imaging;

internal class OperatorAdditionMap : BinaryMapOperator
{
    public OperatorAdditionMap(NumberMap first, NumberMap second) : base(first, second)
    {
    }

    protected override void Process(double[] column, double[] first, double[] second)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = first[i] + second[i];
        }
    }
}
