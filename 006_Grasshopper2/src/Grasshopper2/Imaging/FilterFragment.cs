/*
 * Replaces each pixel with the map value at the tree point nearest to it, which gives flat cells
 * around each point.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Geometry.SpatialTree;
using Grasshopper2.Parallel;
using System;

namespace Grasshopper2.Imaging;

internal class FilterFragment : UnaryMapFilterWithArgument<SpatialTree<PointF>>
{
    public FilterFragment(NumberMap original, SpatialTree<PointF> argument) : base(original, null, argument)
    {
    }

    protected override void Process(int x, double[] column, NumberMap original, SpatialTree<PointF> argument)
    {
        int xMax = original.Width - 1;
        int yMax = original.Height - 1;

        for (int y = 0; y < column.Length; y++)
        {
            int index = argument.NearestItem(new PointF(x, y));
            var grabbed = argument[index];
            // Convert.ToInt32 rounds half to even, so a point at (3.5, 2.5) reads pixel (4, 2);
            // the clip then keeps that pixel inside the map.
            int u = Convert.ToInt32(grabbed.X);
            int v = Convert.ToInt32(grabbed.Y);

            u = u.Clip(0, xMax);
            v = v.Clip(0, yMax);

            column[y] = original[u, v];
        }

    }
}
