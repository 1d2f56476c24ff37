/*
 * Overlays fixed grey noise that tiles every MapSize pixels. The map is built once from a seeded
 * generator, so every instance produces the same pattern for the same strength. Alpha decides
 * whether the noise is skipped, drawn opaque, or combined with the colour sampled further down the
 * stack.
 */
using Eto.Drawing;
using Grasshopper2.Extensions;
using MathNet.Numerics.Random;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class NoisePixelShader : ColourShader
    {
        private readonly float _alpha;
        private readonly float[][] _map;
        private const int MapSize = 200;

        public NoisePixelShader(double strength, float alpha)
        {
            _alpha = alpha.Clip();
            _map = 0f.Create(MapSize, MapSize);

            // Stretches values around 0.5. Strength 0.25 maps the raw 0..1 range to 0.25..0.75,
            // while strength 1 maps it to -0.5..1.5 before the Clip extension clamps it.
            strength *= 2d;

            var rand = new MersenneTwister(2);
            for (int r = 0; r < _map.Length; r++)
            {
                for (int c = 0; c < _map[0].Length; c++)
                {
                    double l = rand.NextDouble();
                    l = 0.5 + (l - 0.5) * strength;
                    _map[r][c] = ((float)l).Clip();
                }
            }
        }

        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            if (_alpha <= 0f)
                return stack.ContinueAndSample(ray);

            // Wrapping the pixel coordinates into the map tiles the noise across the image.
            int x = ray.PixelX.Wrap(0, MapSize);
            int y = ray.PixelY.Wrap(0, MapSize);
            float i = _map[x][y];

            if (_alpha >= 1f)
                return new Color(i, i, i);

            // For partial alpha, the lower layers are sampled first and combined with the
            // translucent grey through Composite.
            var above = stack.ContinueAndSample(ray);
            var t = new Color(i, i, i, _alpha);

            return above.Composite(t);
        }
    }
}
