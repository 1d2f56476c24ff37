/*
 * Squares every pixel in place, so signs are lost: -3 and 3 both become 9.
 */
namespace Grasshopper2.Imaging;
internal class OperatorSquare : UnaryMapOperator
{
    public OperatorSquare(NumberMap original) : base(original)
    {
    }

    protected override void Process(double[] column)
    {
        for (int i = 0; i < column.Length; i++)
        {
            double value = column[i];
            column[i] = value * value;
        }
    }
}
