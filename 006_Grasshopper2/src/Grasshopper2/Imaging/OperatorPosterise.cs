/*
 * Snaps each pixel in place to the nearest entry of a lookup table.
 */
using Grasshopper2.Extensions;
using System;

namespace Grasshopper2.Imaging;
internal class OperatorPosterise : UnaryMapOperator
{
    readonly double[] _table;

    public OperatorPosterise(NumberMap original, double[] table) : base(original)
    {
        _table = table.Duplicate();
        // Array.BinarySearch needs ascending order, so the table is sorted once here.
        Array.Sort(_table);
    }

    protected override void Process(double[] column)
    {
        int count = _table.Length;
        for (int i = 0; i < column.Length; i++)
        {
            double value = column[i];
            int index = Array.BinarySearch(_table, value);
            if (index >= 0)
            {
                column[i] = _table[index];
                continue;
            }
            // A miss returns the complement of the insertion point. An index of 0 or count means
            // the value lies outside the table, so it takes the nearer end.
            index = ~index;
            if (index == 0)
            {
                column[i] = _table[0];
                continue;
            }
            if (index == count)
            {
                column[i] = _table[count - 1];
                continue;
            }
            double upper = Math.Abs(value - _table[index - 1]);
            double lower = Math.Abs(value - _table[index]);
            // Ties go to the higher entry: with {0, 10, 20}, 14 becomes 10 but 15 becomes 20.
            if (upper < lower)
            {
                column[i] = _table[index - 1];
                continue;
            }
            column[i] = _table[index];
        }
    }
}
