/*
 * Sorts each pixel into three bands: below Item1 it takes Item3, above Item2 it takes Item4, and
 * anything else, NaN included, takes Item5.
 */
namespace Grasshopper2.Imaging;
internal class OperatorCategorise : UnaryMapOperatorWithArgument<(double, double, double, double, double)>
{
    public OperatorCategorise(NumberMap original, (double, double, double, double, double) argument) : base(original, argument)
    {
    }

    protected override void Process(double[] column, (double, double, double, double, double) argument)
    {
        for (int i = 0; i < column.Length; i++)
        {
            double value = column[i];
            // The lower test runs first. With (0, 1, -1, 2, 0.5), a pixel of -3 gives -1, 5 gives
            // 2 and 0.4 gives 0.5.
            if (value < argument.Item1)
            {
                column[i] = argument.Item3;
                continue;
            }
            if (value > argument.Item2)
            {
                column[i] = argument.Item4;
                continue;
            }
            column[i] = argument.Item5;
        }
    }
}
