/*
 * Subtracts each pixel from a fixed number, so an argument of 1 turns a pixel of 0.2 into 0.8.
 */
namespace Grasshopper2.Imaging;
internal class OperatorSubtractionFromNum : UnaryMapOperatorWithArgument<double>
{
    public OperatorSubtractionFromNum(NumberMap original, double argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, double argument)
    {
        for (int i = 0; i < column.Length; i++)
        {
            column[i] = argument - column[i];
        }
    }
}
