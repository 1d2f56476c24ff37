/*
 * Replaces each pixel of the first map with the median of its neighbourhood. The neighbourhood is
 * a circle or a box whose radius is read per pixel from the second map.
 */
using System.Collections.Generic;
using Grasshopper2.Extensions;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Parallel;

namespace Grasshopper2.Imaging;

internal class ParallelMedian : BinaryMapFilterWithArgument<ShapeMaskGeometry>
{
    public ParallelMedian(NumberMap first, NumberMap second, IMapSampler sampler, ShapeMaskGeometry geometry)
        : base(first, second, sampler, geometry) { }

    protected override void Process(int x, double[] column, NumberMap first, NumberMap second, ShapeMaskGeometry argument)
    {
        // Build the initial mask
        int radius0 = (int)second[x, 0];
        IShapeMask mask;
        // Any geometry other than Circle builds a square box mask.
        if (argument == ShapeMaskGeometry.Circle) { mask = CircleMask.Create(radius0); }
        else { mask = BoxMask.Create(radius0, radius0); }

        // Prepare list which contains mask values
        var list = new List<double>(mask.SampleCount);

        for (int i = 0; i < column.Length; i++)
        {
            // The cast truncates toward zero, so radii of 2.9 and 2.1 both give a radius-2 mask,
            // and the current mask is reused.
            int radius1 = (int)second[x, i];

            // Rebuild mask if the radius has changed.
            if (radius1 != radius0)
            {
                radius0 = radius1;
                if (argument == ShapeMaskGeometry.Circle) { mask = CircleMask.Create(radius0); }
                else { mask = BoxMask.Create(radius0, radius0); }
            }

            // Clear list
            list.Clear();
            foreach (var offset in mask.Samples)
            {
                // Mask offsets can fall outside the map, so the sampler projects both coordinates;
                // this filter needs a non-null sampler.
                int query0 = Sampler.ProjectX(x + offset.X);
                int query1 = Sampler.ProjectY(i + offset.Y);
                double value = first[query0, query1];
                // NaN pixels are left out, so the median comes only from the remaining values.
                if (double.IsNaN(value)) { continue; }
                list.Add(value);
            }

            double median = list.Median();
            column[i] = median;
        }
    }
}
