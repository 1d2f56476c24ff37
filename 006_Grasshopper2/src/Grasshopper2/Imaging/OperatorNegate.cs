/*
 * Flips the sign of every pixel in place; zero becomes negative zero and NaN stays NaN.
 */
namespace Grasshopper2.Imaging;
internal class OperatorNegate : UnaryMapOperator
{
    public OperatorNegate(NumberMap original) : base(original)
    {
    }

    protected override void Process(double[] column)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = -column[i];
        }
    }
}
