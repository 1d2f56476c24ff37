using Grasshopper.Extensions;
using Eto.Drawing;
using System;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class GradientRadial : ValueShader
    {
        private readonly bool _zero;
        private readonly float _factor;
        private readonly CircleF _circle;
        private readonly Progression _mapping;

        /// <inheritdoc />
        /// <param name="x">X coordinate of the centre of the circle.</param>
        /// <param name="y">Y coordinate of the centre of the circle.</param>
        /// <param name="radius0">Radius at which the gradient value is zero.</param>
        /// <param name="radius1">Radius at which the gradient value is one.</param>
        /// <param name="mapping">Descriptor for how values outside the interval <c>[0,1]</c> should resolve.</param>
        public GradientRadial(float x, float y, float radius0, float radius1, Progression mapping)
            : this(new PointF(x, y), radius0, radius1, mapping)
        {
        }

        /// <inheritdoc />
        public GradientRadial(PointF centre, float radius0, float radius1, Progression mapping)
        {
            // When both radii are equal the ramp has zero width, so a constant 0.5 replaces the
            // division.
            _zero = radius0.Equals(radius1);
            _mapping = mapping;
            _circle = new CircleF(centre, radius0);
            if (_zero) {
                _factor = 0.5f;
            }
            else {
                _factor = 1.0f / (radius1 - radius0);
            }
        }

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            if (_zero) {
                return 0.5f;
            }
            float dx = (float)ray.X - _circle.Centre.X;
            float dy = (float)ray.Y - _circle.Centre.Y;
            float d = (float)Math.Sqrt(dx * dx + dy * dy);
            // The value is 0 at radius0 and 1 at radius1. For example, radii 10 and 30 at distance
            // 20 give 0.5. If radius1 is less than radius0 the ramp runs inward.
            d = (d - _circle.Radius) * _factor;
            switch (_mapping) {
                case Progression.Clip:
                    d = d.Clip(0.0f, 1.0f);
                    break;
                case Progression.Repeat:
                    d = Maths.Wrap(d, 0.0f, 1.0f);
                    break;
                case Progression.Flip:
                    d = Flip(d, 1.0f);
                    break;
                case Progression.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return d;
        }
    }
}
