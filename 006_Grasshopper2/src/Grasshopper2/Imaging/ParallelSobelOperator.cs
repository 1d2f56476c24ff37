/*
 * Computes the edge strength of each pixel as the length of the vector formed by the horizontal
 * and vertical Sobel gradients over its 3 by 3 neighbourhood, one new column per index. Interior
 * pixels read _map directly, and border pixels go through the sampler's projections. Output
 * columns are new arrays, so reading neighbours in _map never sees results written for other
 * columns.
 */
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Parallel;
using System;
using System.Threading;

namespace Grasshopper2.Imaging;

internal class ParallelSobelOperator : ParallelProcess<double[], int>
{
    readonly IMapSampler _sampler;
    readonly double[][] _map;

    readonly double _corner;
    readonly double _centre;

    public ParallelSobelOperator(SobelOperator @operator, IMapSampler sampler, double[][] map)
    {
        switch (@operator)
        {
            case SobelOperator.Standard: _corner = 1.0; _centre = 2.0; break;
            // Adjusted uses lighter corners. The float literals widen to double, so _corner holds
            // the float value closest to 0.6.
            case SobelOperator.Adjusted: _corner = 0.6f; _centre = 2.0f; break;
            default: throw new ArgumentOutOfRangeException("Unrecognised sobel operator: " + @operator.ToString());
        }
        _sampler = sampler;
        _map = map;
    }

    protected override double[] Process(int x, CancellationToken token)
    {
        // The height comes from the first column, so all columns are taken to have the same
        // length.
        int height = _map[0].Length;
        double[] column = new double[height];

        // The first and last columns need projection on every row; other columns need it only for
        // their top and bottom rows.
        if (x == 0 || x == _map.Length - 1)
        {
            for (int y = 0; y < height; y++)
            {
                column[y] = SampleSafe(x, y);
            }
            return column;
        }
        column[0] = SampleSafe(x, 0);
        column[height - 1] = SampleSafe(x, height - 1);

        for (int y = 1; y < (height - 1); y++)
        {
            column[y] = Sample(x, y);
        }
        return column;
    }

    double Sample(int x, int y)
    {
        int x0 = x - 1;
        int x1 = x;
        int x2 = x + 1;

        int y0 = y - 1;
        int y1 = y;
        int y2 = y + 1;

        // u is the x + 1 column minus the x - 1 column and v is the y + 1 row minus the y - 1 row,
        // with _centre weighting the middle entries; the pixel itself is never read. With Standard
        // weights, a step from 0 on the left to 1 on the right gives u = 4, v = 0 and a result of
        // 4.
        double u = 0.0;
        u += -_corner * _map[x0][y0]; // First column
        u += -_centre * _map[x0][y1];
        u += -_corner * _map[x0][y2];
        u +=  _corner * _map[x2][y0]; // Third column
        u +=  _centre * _map[x2][y1];
        u +=  _corner * _map[x2][y2];

        double v = 0.0;
        v += -_corner * _map[x0][y0]; // First row
        v += -_centre * _map[x1][y0];
        v += -_corner * _map[x2][y0];
        v +=  _corner * _map[x0][y2]; // Third row
        v +=  _centre * _map[x1][y2];
        v +=  _corner * _map[x2][y2];

        return Math.Sqrt((u * u) + (v * v));
    }

    double SampleSafe(int x, int y)
    {
        // Same sums as Sample, but every index passes through the sampler so that border pixels
        // read valid neighbours.
        int x0 = _sampler.ProjectX(x - 1);
        int x1 = _sampler.ProjectX(x);
        int x2 = _sampler.ProjectX(x + 1);
        
        int y0 = _sampler.ProjectY(y - 1);
        int y1 = _sampler.ProjectY(y);
        int y2 = _sampler.ProjectY(y + 1);

        double u = 0.0;
        u += -_corner * _map[x0][y0]; // First column
        u += -_centre * _map[x0][y1];
        u += -_corner * _map[x0][y2];
        u +=  _corner * _map[x2][y0]; // Third column
        u +=  _centre * _map[x2][y1];
        u +=  _corner * _map[x2][y2];

        double v = 0.0;
        v += -_corner * _map[x0][y0]; // First row
        v += -_centre * _map[x1][y0];
        v += -_corner * _map[x2][y0];
        v +=  _corner * _map[x0][y2]; // Third row
        v +=  _centre * _map[x1][y2];
        v +=  _corner * _map[x2][y2];

        return Math.Sqrt((u * u) + (v * v));
    }
}
