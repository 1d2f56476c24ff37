/*
 * Combines two equally sized maps pixel by pixel into a new map and passes one fixed argument to
 * every column. Process receives the raw column arrays at one index and the matching zeroed result
 * column, so subclasses work pointwise.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using System;
using System.Threading;

namespace Grasshopper2.Imaging;

abstract class BinaryMapOperatorWithArgument<T> : ParallelProcess<int>
{
    readonly double[][] _array;
    readonly double[][] _first;
    readonly double[][] _second;
    readonly T _argument;

    protected BinaryMapOperatorWithArgument(NumberMap first, NumberMap second, T argument)
    {
        first.ThrowOnSizeDiscrepancy(second);

        // Process indexes raw columns, so a map whose Map is null, which the message calls a
        // constant map, is refused.
        _first = first.Map ?? throw new ArgumentException("First argument may not be a constant map.");
        _second = second.Map ?? throw new ArgumentException("Second argument may not be a constant map.");
        _array = 0.0.Create(first.Width, first.Height);
        _argument = argument;
    }

    public NumberMap Perform(CancellationToken token = default)
    {
        Perform(0.ArrayTo(_array.Length), token);

        return new NumberMap(_array, false);
    }

    protected sealed override void Process(int x, CancellationToken token)
    {
        Process(_array[x], _first[x], _second[x], _argument);
    }

    protected abstract void Process(double[] column, double[] first, double[] second, T argument);
}
