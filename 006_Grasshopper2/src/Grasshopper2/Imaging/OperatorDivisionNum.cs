/*
 * Divides a fixed number by each pixel, so a numerator of 1 turns a pixel of 4 into 0.25.
 */
namespace Grasshopper2.Imaging;
internal class OperatorDivisionNum : UnaryMapOperatorWithArgument<double>
{
    public OperatorDivisionNum(NumberMap original, double numerator) : base(original, numerator)
    {
    }

    protected override void Process(double[] column, double numerator)
    {
        for (int i = 0; i < column.Length; i++)
        {
            double value = column[i];
            // A zero pixel becomes positive infinity whatever the sign of the numerator.
            if (value.Equals(0d)) { column[i] = double.PositiveInfinity; }
            else { column[i] = numerator / value; }
        }
    }
}
