/*
 * Pixelates a map: each pixel takes the value of the first pixel in its _x by _y block, and each
 * index returns a new column.
 */
using Grasshopper2.Parallel;
using System.Threading;

namespace Grasshopper2.Imaging;

internal class FilterPixelate : ParallelProcess<double[], int>
{
    readonly double[][] _map;
    readonly int _x;
    readonly int _y;

    public FilterPixelate(NumberMap map, int width, int height)
    {
        _map = map.Map;
        _x = width;
        _y = height;
    }

    protected override double[] Process(int x, CancellationToken token)
    {
        // With _x = 4, column 6 reads column 4. A block size of zero makes % throw
        // DivideByZeroException.
        int column = x - (x % _x);
        double[] array = new double[_map[x].Length];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = _map[column][i - (i % _y)];
        }
        return array;
    }
}
