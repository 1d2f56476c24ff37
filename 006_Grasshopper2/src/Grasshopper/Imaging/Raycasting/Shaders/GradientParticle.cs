/*
 * Sums the influence of a fixed set of points: for each ray the distance to every particle is fed
 * to the falloff function, and the results are added in double precision before one final cast to
 * float.
 */
using Grasshopper.Extensions;
using Grasshopper.Types.Functions;
using Eto.Drawing;
using System;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class GradientParticle : ValueShader
    {
        private readonly Function _falloff;
        private readonly PointF[] _points;

        /// <summary>
        /// Initialises a new instance of the <see cref="GradientParticle"/> class.
        /// </summary>
        /// <param name="falloff">Falloff of the influence of a particle.</param>
        /// <param name="particles">Particles.</param>
        public GradientParticle(Function falloff, params PointF[] particles)
        {
            // A null or empty particle list is rejected here, so ValueAt always loops over at
            // least one point.
            if (particles == null || particles.Length == 0) {
                throw new ArgumentException("At least a single particle is required.");
            }
            _points = particles.Duplicate();
            _falloff = falloff ?? throw new ArgumentNullException(nameof(falloff));
        }

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            double result = 0.0;
            var p0 = new PointF((float)ray.X, (float)ray.Y);
            for (int i = 0; i < _points.Length; i++) {
                float distance = p0.Distance(_points[i]);
                double tmp = _falloff.Y(distance);
                // NaN falloff values are skipped instead of poisoning the sum; if every particle
                // yields NaN the result is 0.
                if (!double.IsNaN(tmp)) {
                    result += tmp;
                }
            }
            return (float)result;
        }
    }
}
