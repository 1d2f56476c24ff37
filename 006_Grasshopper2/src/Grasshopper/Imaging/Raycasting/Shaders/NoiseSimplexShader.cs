/*
 * Value shader producing simplex noise over the ray's transformed X and Y, remapped into the range
 * from minimum to maximum. The wavelength constructor scales coordinates by the reciprocal, so
 * longer wavelengths give broader features.
 */
using System;
using MathNet.Numerics.Distributions;
using Grasshopper.Types.Functions.Standard;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class NoiseSimplexShader : ValueShader
  {
    private readonly float _minimum;
    private readonly float _maximum;
    private readonly Transform2D _transform;

    public NoiseSimplexShader(double waveLength, float minimum, float maximum) :
      this(Transform2D.Scale(1 / waveLength), minimum, maximum)
    { }

    public NoiseSimplexShader(Transform2D transform, float minimum = 0, float maximum = 1)
    {
      _transform = transform;
      _minimum = minimum;
      _maximum = maximum;
    }

    public override float ValueAt(Ray ray, IObjectStack stack)
    {
      // Shortcut for single value.
      if (_minimum.Equals(_maximum))
        return _minimum;

      // Apply transform.
      _transform.Apply(ray.X, ray.Y, out var x, out var y);

      // Determine noise.
      var noise = 0.5 * SimplexNoise.Generate(x, y) + 0.5;
      // The raw noise n is first mapped by 0.5n + 0.5, so a raw 0 lands halfway: with minimum 2
      // and maximum 6 it gives 4. The clamp below holds the result inside the range.
      noise = _minimum + noise * (_maximum - _minimum);
      
      if (noise <= _minimum)
        noise = _minimum;
      else if (noise > _maximum)
        noise = _maximum;

      return (float)noise;
    }

  }
}
