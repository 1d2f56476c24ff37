/*
 * Builds a new map from two equally sized maps column by column. Perform runs the inherited
 * Perform over the column indices. Each index reaches Process with its own zeroed result column
 * and both whole maps, and the filled columns come back as a NumberMap.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using System;
using System.Threading;

namespace Grasshopper2.Imaging;

abstract class BinaryMapFilter : ParallelProcess<int>
{
    readonly double[][] _array;
    readonly NumberMap _first;
    readonly NumberMap _second;

    protected BinaryMapFilter(NumberMap first, NumberMap second)
    {
        _first = first ?? throw new ArgumentNullException(nameof(first));
        _second = second ?? throw new ArgumentNullException(nameof(second));
        _first.ThrowOnSizeDiscrepancy(_second);
        _array = 0.0.Create(first.Width, first.Height);
    }

    public NumberMap Perform(CancellationToken token = default)
    {
        Perform(0.ArrayTo(_array.Length), token);

        return new NumberMap(_array, false);
    }

    protected sealed override void Process(int x, CancellationToken token)
    {
        // Each call writes only _array[x], so different columns never share output storage.
        Process(x, _array[x], _first, _second);
    }

    protected abstract void Process(int x, double[] column, NumberMap first, NumberMap second);
}
