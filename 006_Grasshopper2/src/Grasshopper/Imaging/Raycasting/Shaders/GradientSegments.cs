/*
 * Produces a distance field around line segments: for each ray the shortest distance to any
 * segment is divided by scale and resolved into range by the Progression mode. Segments are given
 * directly or built from polyline vertices, each consecutive pair forming one segment. A scale
 * with magnitude below 1e-32 puts the shader into a degenerate mode that returns 0.5 everywhere.
 */
using Grasshopper.Extensions;
using Eto.Drawing;
using System;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class GradientSegments : ValueShader
    {
        private readonly bool _zero;
        private readonly float _factor;
        private readonly LineF[] _lines;
        private readonly Progression _mapping;

        /// <inheritdoc />
        /// <param name="scale">Distance where colouring should reach the full range.</param>
        /// <param name="mapping">Descriptor for how values outside the interval <c>[0,1]</c> should resolve.</param>
        /// <param name="vertices">Polyline vertices, each two consecutive points form a segment.</param>
        public GradientSegments(float scale, Progression mapping, params PointF[] vertices)
            : this(scale, mapping, VerticesToSegments(vertices))
        {
        }

        private static LineF[] VerticesToSegments(PointF[] vertices)
        {
            // Math.Max keeps the length non-negative, so zero or one vertex gives an empty array;
            // four vertices give three segments.
            LineF[] segments = new LineF[Math.Max(0, vertices.Length - 1)];
            for (int i = 0; i < vertices.Length - 1; i++) {
                segments[i] = new LineF(vertices[i], vertices[i + 1]);
            }
            return segments;
        }

        /// <inheritdoc />
        /// <param name="scale">Distance where colouring should reach the full range.</param>
        /// <param name="mapping">Descriptor for how values outside the interval <c>[0,1]</c> should resolve.</param>
        /// <param name="segments">Line segments.</param>
        public GradientSegments(float scale, Progression mapping, params LineF[] segments)
        {
            // A near-zero scale would make 1/scale blow up; _factor is then never read because
            // ValueAt returns 0.5 before using it.
            _zero = Math.Abs(scale) < 1.0e-32;
            if (_zero) {
                _factor = 0.5f;
            }
            else {
                _factor = 1.0f / scale;
            }
            _mapping = mapping;
            _lines = segments.Duplicate();
        }

        /// <inheritdoc />
        public override float ValueAt(Ray ray, IObjectStack stack)
        {
            if (_zero) {
                return 0.5f;
            }
            var p0 = new PointF((float)ray.X, (float)ray.Y);
            // With no segments the loop never runs and minDist stays float.MaxValue before being
            // rooted, scaled and mapped.
            float minDist = float.MaxValue;
            for (int i = 0; i < _lines.Length; i++) {
                float t = _lines[i].ClosestParameter(p0, true); // [0,1]
                var p1 = _lines[i].PointAt(t);
                // Squared distances are compared so the square root is taken once, after the loop,
                // on the minimum only.
                float dist = (p1.X - p0.X) * (p1.X - p0.X) + (p1.Y - p0.Y) * (p1.Y - p0.Y);
                minDist = Math.Min(minDist, dist);
            }
            minDist = (float)Math.Sqrt(minDist);
            // Example: scale 10 and a nearest segment 25 units away give 2.5, which Clip turns
            // into 1 and None leaves as 2.5.
            minDist *= _factor;
            switch (_mapping) {
                case Progression.Clip:
                    minDist = minDist.Clip(0.0f, 1.0f);
                    break;
                case Progression.Repeat:
                    minDist = Maths.Wrap(minDist, 0.0f, 1.0f);
                    break;
                case Progression.Flip:
                    minDist = Flip(minDist, 1.0f);
                    break;
                case Progression.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return minDist;
        }
    }
}
