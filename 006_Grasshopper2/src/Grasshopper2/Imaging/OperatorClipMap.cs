/*
 * Clips each pixel between the two values found at the same position in two bound maps.
 */
using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging;
internal class OperatorClipMap : UnaryMapFilterWithArgument<(NumberMap, NumberMap)>
{
    public OperatorClipMap(NumberMap original, (NumberMap, NumberMap) argument) :
        base(original, null, argument)
    {
    }

    protected override void Process(int x, double[] column, NumberMap original, (NumberMap, NumberMap) argument)
    {
        NumberMap map0 = argument.Item1;
        NumberMap map1 = argument.Item2;
        for (int y = 0; y < column.Length; y++)
        {
            double value0 = map0[x, y];
            double value1 = map1[x, y];
            // Sorting makes the order of the bound maps irrelevant: bounds 5 and 2 clip a pixel of
            // 7 to 5.
            Maths.Sort(ref value0, ref value1);
            column[y] = original[x, y].Clip(value0, value1);
        }
    }
}
