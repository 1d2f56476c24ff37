/*
 * Base for filters that build a new map from one map and a fixed argument, column by column.
 * Process receives the column index, its zeroed result column, the whole source map and the
 * argument. Perform returns the filled columns as a NumberMap.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using System;
using System.Threading;

namespace Grasshopper2.Imaging;

abstract class UnaryMapFilterWithArgument<T> : ParallelProcess<int>
{
    readonly double[][] _array;
    readonly NumberMap _original;
    readonly T _argument;
    protected readonly IMapSampler Sampler;

    protected UnaryMapFilterWithArgument(NumberMap original, IMapSampler? sampler = null, T argument = default!)
    {
        _original = original ?? throw new ArgumentNullException(nameof(original));
        _array = 0.0.Create(original.Width, original.Height);
        _argument = argument;
        // Sampler stays null when none is passed, so only subclasses constructed with a sampler
        // may call it.
        Sampler = sampler!;
    }

    public NumberMap Perform(CancellationToken token = default)
    {
        Perform(0.ArrayTo(_array.Length), token);

        return new NumberMap(_array, false);
    }

    protected sealed override void Process(int x, CancellationToken token)
    {
        Process(x, _array[x], _original, _argument);
    }

    protected abstract void Process(int x, double[] column, NumberMap original, T argument);
}
