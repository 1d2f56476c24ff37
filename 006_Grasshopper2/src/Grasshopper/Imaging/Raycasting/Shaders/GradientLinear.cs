/*
 * Produces a value along the axis from point0 to point1 by projecting the ray position onto that
 * line, then resolving the line parameter into range with the Progression mode.
 */
using Grasshopper.Extensions;
using Eto.Drawing;
using System;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class GradientLinear : ValueShader
    {
        private readonly LineF _axis;
        private readonly bool _zero;
        private readonly Progression _mapping;

        /// <inheritdoc />
        public GradientLinear(float x0, float y0, float x1, float y1, Progression mapping)
            : this(new PointF(x0, y0), new PointF(x1, y1), mapping)
        {
        }

        /// <inheritdoc />
        public GradientLinear(PointF point0, PointF point1, Progression mapping)
        {
            _mapping = mapping;
            _axis = new LineF(point0, point1);
            _zero = _axis.IsZero;
        }

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            // A zero-length axis has no direction to project onto, so every ray gets the midpoint
            // 0.5.
            if (_zero) {
                return 0.5f;
            }
            // Called with false, unlike the [0,1]-bounded call in GradientSegments, so points
            // beyond either end can give values outside [0,1] for the mapping to resolve.
            float distance = _axis.ClosestParameter(new PointF((float)ray.X, (float)ray.Y), false);
            // Clip clamps to [0,1] (a parameter of 1.25 becomes 1), Repeat wraps into [0,1], Flip
            // uses the base-class Flip with period 1, None keeps the raw parameter, and any other
            // enum value throws.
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
