using Grasshopper.Extensions;
using Grasshopper.Types.Numeric;
using Eto.Drawing;
using System;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class GradientDisc : ValueShader
    {
        private readonly bool _zero;
        private readonly float _factor;
        private readonly float _interior;
        private readonly float _exterior;
        private readonly bool _constantInterior;
        private readonly bool _constantExterior;
        private readonly CircleF _disc;
        private readonly Progression _mapping;

        /// <inheritdoc />
        /// <param name="disc">Disc.</param>
        /// <param name="scale">Scale.</param>
        /// <param name="mapping">Descriptor for how values outside the interval <c>[0,1]</c> should resolve.</param>
        /// <param name="interior">
        /// Optional value to use inside the disc. If not specified, the values are interpolated with normal
        /// falloff.
        /// </param>
        /// <param name="exterior">
        /// Optional value to use outside the disc. If not specified, the values are interpolated with normal
        /// falloff.
        /// </param>
        public GradientDisc(CircleF disc, float scale, Progression mapping, float? interior = default(float?), float? exterior = default(float?))
        {
            _disc = disc;
            _mapping = mapping;
            // A near-zero scale is flagged up front so that 1/scale is never computed. Such discs
            // yield a constant 0.5 outside any fixed interior or exterior value.
            _zero = Math.Abs(scale) < 1.0e-32;
            _factor = _zero ? 0.5f : 1.0f / scale;
            _interior = interior ?? default;
            _exterior = exterior ?? default;
            // The constant flags are derived from HasValue, because a supplied value of 0 must
            // still count as set.
            _constantInterior = interior.HasValue;
            _constantExterior = exterior.HasValue;
        }

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            float distance = _disc.Centre.Distance(new PointF((float)ray.X, (float)ray.Y));
            if (distance <= _disc.Radius) {
                if (_constantInterior) {
                    return _interior;
                }
                // Inside the disc, distance measures inward from the rim, so the value is 0 at the
                // rim and grows towards the centre.
                distance = _disc.Radius - distance;
            }
            else {
                if (_constantExterior) {
                    return _exterior;
                }
                // Outside the disc, distance measures outward from the rim. Both sides reach 1 at
                // one scale away from the edge.
                distance -= _disc.Radius;
            }
            if (_zero) {
                return 0.5f;
            }
            // The distance is normalised by scale. For example, a distance of 3 with scale 6 gives
            // 0.5 before mapping.
            distance *= _factor;
            switch (_mapping) {
                case Progression.Clip:
                    distance = distance.Clip(0.0f, 1.0f);
                    break;
                case Progression.Repeat:
                    distance = Maths.Wrap(distance, 0.0f, 1.0f);
                    break;
                case Progression.Flip:
                    distance = Flip(distance, 1.0f);
                    break;
                case Progression.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return distance;
        }
    }
}
