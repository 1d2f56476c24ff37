/*
 * Convolves a map with a kernel, one output column per index. Pixels far enough from every edge
 * read their neighbourhood directly, and pixels within the kernel radius of an edge go through the
 * sampler's projections. Both paths sum kernel weight times pixel value and scale the total by
 * _kernel.Inverse.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Parallel;

namespace Grasshopper2.Imaging;

internal class ParallelConvolutionFilter : UnaryMapFilter
{
    readonly ConvolutionKernel _kernel;

    public ParallelConvolutionFilter(NumberMap original, IMapSampler sampler, ConvolutionKernel kernel) : base(original, sampler)
    {
        _kernel = kernel;
    }

    protected override void Process(int x, double[] column, NumberMap original)
    {
        int mapWidth = original.Width;
        int mapHeight = original.Height;

        int kernelHalfWidth = _kernel.RadiusX;
        int kernelHalfHeight = _kernel.RadiusY;

        // These are the last column and row whose whole neighbourhood fits in the map. For a 100
        // by 80 map with radii of 2, maxX is 97 and maxY is 77, so columns 0, 1, 98 and 99 and
        // rows 0, 1, 78 and 79 take the boundary path. If the map is narrower than the kernel,
        // maxX falls below RadiusX and every column takes the boundary path.
        int maxX = (mapWidth - kernelHalfWidth - 1);
        int maxY = (mapHeight - kernelHalfHeight - 1);

        // Sample from border calculations
        if (x < kernelHalfWidth || x > maxX)
        {
            // Iterate along the column
            for (int y = 0; y < mapHeight; y++)
            {
                column[y] = SampleBoundary(x, y, original);
            }
            return;
        }

        // Sample interior calculations
        for (int y = 0; y < mapHeight; y++)
        {
            if (y < kernelHalfHeight || y > maxY)
            {
                column[y] = SampleBoundary(x, y, original);
                continue;
            }
            column[y] = SampleInterior(x, y, original);
        }
    }

    private double SampleInterior(int x, int y, NumberMap map)
    {
        double value = 0.0;
        for (int i = 0; i < _kernel.Width; i++)
        {
            for (int j = 0; j < _kernel.Height; j++)
            {
                // Indices are used without projection. They stay inside the map because Process
                // sends only pixels at least RadiusX and RadiusY from every edge, for a kernel
                // that spans its radius on either side.
                int indexX = (x - _kernel.RadiusX) + i;
                int indexY = (y - _kernel.RadiusY) + j;
                value += _kernel[i, j] * map[indexX, indexY];
            }
        }
        return value * _kernel.Inverse;
    }

    private double SampleBoundary(int x, int y, NumberMap map)
    {
        double value = 0.0;
        for (int i = 0; i < _kernel.Width; i++)
        {
            for (int j = 0; j < _kernel.Height; j++)
            {
                // Same sum as SampleInterior, but every index passes through the sampler, so
                // offsets past the edges still read a valid pixel.
                int indexX = Sampler.ProjectX((x - _kernel.RadiusX) + i);
                int indexY = Sampler.ProjectY((y - _kernel.RadiusY) + j);
                value += _kernel[i, j] * map[indexX, indexY];
            }
        }
        return value * _kernel.Inverse;
    }
}
