/*
 * Builds a new map from two equally sized maps column by column, and hands every column one fixed
 * argument and an optional sampler. Perform runs the inherited Perform over the column indices and
 * returns the filled columns, which start zeroed, as a NumberMap.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using System;
using System.Threading;

namespace Grasshopper2.Imaging;

abstract class BinaryMapFilterWithArgument<T> : ParallelProcess<int>
{
    readonly double[][] _array;
    readonly NumberMap _first;
    readonly NumberMap _second;
    readonly T _argument;
    protected readonly IMapSampler Sampler;

    protected BinaryMapFilterWithArgument(NumberMap first, NumberMap second, IMapSampler? sampler = null, T argument = default!)
    {
        _first = first ?? throw new ArgumentNullException(nameof(first));
        _second = second ?? throw new ArgumentNullException(nameof(second));
        _first.ThrowOnSizeDiscrepancy(_second);
        _argument = argument;
        // Sampler stays null when none is passed, so only subclasses built with a sampler may call
        // it.
        Sampler = sampler!;
        _array = 0.0.Create(first.Width, first.Height);
    }

    public NumberMap Perform(CancellationToken token = default)
    {
        Perform(0.ArrayTo(_array.Length), token);

        return new NumberMap(_array, false);
    }

    protected sealed override void Process(int x, CancellationToken token)
    {
        Process(x, _array[x], _first, _second, _argument);
    }

    protected abstract void Process(int x, double[] column, NumberMap first, NumberMap second, T argument);
}
