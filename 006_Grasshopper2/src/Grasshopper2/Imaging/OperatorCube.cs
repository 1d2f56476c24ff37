/*
 * Cubes every pixel in place and keeps the sign, so -2 becomes -8; large values overflow to
 * infinity.
 */
namespace Grasshopper2.Imaging;
internal class OperatorCube : UnaryMapOperator
{
    public OperatorCube(NumberMap original) : base(original)
    {
    }

    protected override void Process(double[] column)
    {
        for (int i = 0; i < column.Length; i++)
        {
            double value = column[i];
            column[i] = value * value * value;
        }
    }
}
