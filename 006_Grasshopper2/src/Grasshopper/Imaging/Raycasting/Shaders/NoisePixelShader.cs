using Eto.Drawing;
using Grasshopper.Extensions;
using MathNet.Numerics.Random;
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  /// <summary>
  /// Fixed 200x200 grayscale noise tile, repeated across the image.
  /// </summary>
  public sealed class NoisePixelShader : ColourShader
  {
    private readonly float _alpha;
		private readonly float[][] _map;

    private const int MapSize = 200;

    public NoisePixelShader(double strength, float alpha)
    {
      _alpha = alpha.Clip(0, 1);
			_map = ArrayEx.Create(0f, MapSize, MapSize);

      // Doubled so strength 1 spreads the [0, 1) random values to [-0.5, 1.5) around 0.5 before
      // clipping.
      strength *= 2;
			// Fixed seed, so the same noise appears on every render.
			var random = new MersenneTwister(2);
			for (var j = 0; j < _map.Length; j++)
      {
				for (var k = 0; k < _map[0].Length; k++)
				{
          var value = random.NextDouble();
          value = 0.5 + (value - 0.5) * strength;
					_map[j][k] = ((float)value).Clip(0, 1);
				}
      }
		}

		public override Color ColourAt(Ray ray, IObjectStack stack)
    {
			// Shortcut if there is no noise to apply.
			if (_alpha <= 0)
				return stack.ContinueAndSample(ray);

			// Convert to cooridinates which have wrapping edges.
			var x = Maths.Wrap(ray.PixelX, 0, MapSize);
			var y = Maths.Wrap(ray.PixelY, 0, MapSize);

			// Grayscale.
			var level = _map[x][y];

      // Replicate the background if no noise is visible.
      if (_alpha >= 1)
        return new Color(level, level, level, 1);

      // Otherwise composite a grayscale background.
      return stack.ContinueAndSample(ray).Composite(new Color(level, level, level, _alpha));
		}
	}
}
