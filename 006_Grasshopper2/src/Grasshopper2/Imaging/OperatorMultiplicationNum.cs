/*
 * Scales every pixel in place by a fixed factor; a negative factor also flips the sign, so -2
 * turns 3 into -6.
 */
namespace Grasshopper2.Imaging;
internal class OperatorMultiplicationNum : UnaryMapOperatorWithArgument<double>
{
    public OperatorMultiplicationNum(NumberMap original, double argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, double argument)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] *= argument;
        }
    }
}
