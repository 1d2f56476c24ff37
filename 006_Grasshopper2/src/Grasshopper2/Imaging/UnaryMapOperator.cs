/*
 * Base for pointwise operations on one map. Process rewrites each column of the array taken from
 * original.Map.Duplicate() in place, and Perform returns that array as a NumberMap.
 */
using Grasshopper2.Extensions;
using Grasshopper2.Parallel;
using System.Threading;

namespace Grasshopper2.Imaging;

abstract class UnaryMapOperator : ParallelProcess<int>
{
    readonly double[][] _array;

    protected UnaryMapOperator(NumberMap original)
    {
        _array = original.Map.Duplicate();
    }

    public NumberMap Perform(CancellationToken token = default)
    {
        Perform(0.ArrayTo(_array.Length), token);

        return new NumberMap(_array, false);
    }

    protected sealed override void Process(int x, CancellationToken token)
    {
        // The work is done in place, so a second Perform applies the operation again to the
        // previous result.
        Process(_array[x]);
    }

    protected abstract void Process(double[] column);
}
