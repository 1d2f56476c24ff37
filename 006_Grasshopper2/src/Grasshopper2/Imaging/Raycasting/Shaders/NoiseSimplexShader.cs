/*
 * Produces a scalar field from 2D simplex noise sampled at transformed ray coordinates. The noise
 * is mapped linearly into the range minimum..maximum and clamped to it.
 */
using Eto.Drawing;
using Grasshopper2.Types.Functions.Standard;
using System;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class NoiseSimplexShader : ValueShader
    {
        private readonly float _minimum;
        private readonly float _maximum;
        private readonly Transform2D _transform;

        public NoiseSimplexShader(double waveLength, float minimum, float maximum)
            : this(Transform2D.Scale(1d / waveLength), minimum, maximum) { }

        public NoiseSimplexShader(Transform2D transform, float minimum = 0f, float maximum = 1f)
        {
            _transform = transform;
            _minimum = minimum;
            _maximum = maximum;
        }

        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            // Equal bounds return the constant without evaluating noise.
            if (_minimum.Equals(_maximum))
                return _minimum;

            _transform.Apply(ray.X, ray.Y, out double x, out double y);

            // Remaps the noise through 0.5n + 0.5 and then onto the range. For example, n = 0
            // gives the midpoint of minimum and maximum.
            double t = 0.5 * SimplexNoise.Generate(x, y) + 0.5;
            t = _minimum + t * (_maximum - _minimum);
            if (t <= _minimum)
                t = _minimum;
            else if (t > _maximum)
                t = _maximum;

            return (float)t;
        }
    }
}
