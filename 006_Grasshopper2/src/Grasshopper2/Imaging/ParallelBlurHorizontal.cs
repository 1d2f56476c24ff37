/*
 * Blurs a map along x with a radius read per pixel from a second map. Each output pixel is a
 * weighted sum of its neighbours on the same row.
 */
using System;
using Grasshopper2.Imaging.Shaders;
using Grasshopper2.Parallel;

namespace Grasshopper2.Imaging;

internal class ParallelBlurHorizontal : UnaryMapFilterWithArgument<NumberMap>
{
    readonly BlurProfileType _profile;

    public ParallelBlurHorizontal(NumberMap source, NumberMap radius, IMapSampler sampler, BlurProfileType profile) :
       base(source, sampler, radius)
    {
        _profile = profile;
    }

    protected override void Process(int x, double[] column, NumberMap original, NumberMap argument)
    {
        double radius0 = argument[x, 0];
        BlurProfile profile = BlurProfile.Create((float)radius0, _profile);
        for (int y = 0; y < column.Length; y++)
        {
            double radius1 = argument[x, y];
            // The profile is rebuilt only when the radius moves more than 0.1 from the radius it
            // was built with: 3.0 followed by 3.05 reuses it, and 3.2 rebuilds it.
            if (Math.Abs(radius1 - radius0) > 0.1)
            {
                profile = BlurProfile.Create((float)radius1, _profile);
                radius0 = radius1;
            }
            double sample = 0.0;
            foreach (var offset in profile.Samples)
            {
                // Offsets can leave the map near its edges. Sampler.ProjectX supplies the column
                // that is actually read, so this filter needs a non-null sampler.
                int offsetX = Sampler.ProjectX(x + offset.Offset);
                sample += original[offsetX, y] * offset.Weight;
            }

            column[y] = sample;
        }
    }
}
