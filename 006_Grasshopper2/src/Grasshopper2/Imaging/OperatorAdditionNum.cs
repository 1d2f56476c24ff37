/*
 * Adds one fixed number to every pixel in place, so an argument of 0 leaves the values unchanged.
 */
namespace Grasshopper2.Imaging;
internal class OperatorAdditionNum : UnaryMapOperatorWithArgument<double>
{
    public OperatorAdditionNum(NumberMap original, double argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, double argument)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] += argument;
        }
    }
}
