/*
 * Adds simplex noise to a map, one new column per index. For each pixel, the noise value blends
 * that pixel's entries in the min and max maps, and the blend is added to the pixel.
 */
using System.Threading;
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using Grasshopper2.Types;
using Grasshopper2.Types.Functions.Standard;

namespace Grasshopper2.Imaging;

internal class ParallelPerlinAdder : ParallelProcess<double[], int>
{
    readonly NumberMap _map;
    readonly NumberMap _min;
    readonly NumberMap _max;

    readonly double _offsetX;
    readonly double _offsetY;

    readonly NumberMap _waveLength;

    public ParallelPerlinAdder(NumberMap map, NumberMap min, NumberMap max, double offsetX, double offsetY, NumberMap waveLength)
    {
        _map = map;
        _min = min;
        _max = max;

        _offsetX = offsetX;
        _offsetY = offsetY;
        _waveLength = waveLength;
    }

    protected override double[] Process(int x, CancellationToken token)
    {
        double[] array = _map.Map[x].Duplicate();
        for (int y = 0; y < array.Length; y++)
        {
            // Calculate Perlin value
            double wavelength = 1.0 / _waveLength[x, y];
            // The noise coordinates are the pixel's distance from the offset divided by the local
            // wave length. A wave length of 50 at x = 100 with an offset of 0 gives 2; a wave
            // length of 0 makes the factor infinite.
            double xPerlin = wavelength * (x - _offsetX);
            double yPerlin = wavelength * (y - _offsetY);
            double perlin = SimplexNoise.Generate(xPerlin, yPerlin);
            perlin = 0.5 * perlin + 0.5; // Project to 0.0 -> 1.0

            // Calculate preferred curve
            double u = 1.0 - perlin;
            double value0 = u * _min[x, y];
            double value1 = perlin * _max[x, y];
            
            // This is a straight blend: noise of 0.25 with min 0 and max 8 adds 2.
            double curve = value0 + value1;

            array[y] += curve;
        }
        return array;
    }
}
