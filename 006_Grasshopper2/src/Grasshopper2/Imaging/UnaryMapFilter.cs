/*
 * Base for filters that build a new map from one map, column by column. Process receives the
 * column index, its zeroed result column and the whole source map, so subclasses can read
 * neighbours. Perform returns the filled columns as a NumberMap.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using System;
using System.Threading;

namespace Grasshopper2.Imaging;

abstract class UnaryMapFilter : ParallelProcess<int>
{
    readonly double[][] _array;
    readonly NumberMap _original;
    protected readonly IMapSampler Sampler;

    protected UnaryMapFilter(NumberMap original, IMapSampler? sampler = null)
    {
        _original = original ?? throw new ArgumentNullException(nameof(original));
        _array = 0.0.Create(original.Width, original.Height);
        // Sampler stays null when none is passed, so only subclasses given a sampler may call it.
        Sampler = sampler!;
    }

    public NumberMap Perform(CancellationToken token = default)
    {
        Perform(0.ArrayTo(_array.Length), token);

        return new NumberMap(_array, false);
    }

    protected sealed override void Process(int x, CancellationToken token)
    {
        Process(x, _array[x], _original);
    }

    protected abstract void Process(int x, double[] column, NumberMap original);
}
