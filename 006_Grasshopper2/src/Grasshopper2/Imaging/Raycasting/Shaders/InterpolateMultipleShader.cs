/*
 * Blends colour shaders anchored at 2D points. Each point's falloff function turns the distance
 * from the ray to that point into a weight. The result is the weighted mean of the sampled
 * colours, with each channel clamped to 0..1. Points whose weight is NaN are skipped. When the
 * total weight is exactly zero, sampling continues down the stack. Constructors accept plain
 * colours or shaders, and a single falloff or one per point. All of them funnel into the last
 * constructor, which validates and copies.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Types.Functions;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class InterpolateMultipleShader : ColourShader
    {
        private readonly PointF[] _points;

        private readonly ColourShader[] _colours;

        private readonly Function[] _falloffs;

        /// <summary>
        /// A single falloff is expanded into points.Length entries by its Create extension, so each
        /// point gets its own entry.
        /// </summary>
        public InterpolateMultipleShader(PointF[] points, Color[] colours, Function falloff)
            : this(points, ToColourShaderArray(colours), falloff.Create(points.Length)) { }

        public InterpolateMultipleShader(PointF[] points, ColourShader[] colours, Function falloff)
           : this(points, colours, falloff.Create(points.Length)) { }

        public InterpolateMultipleShader(PointF[] points, Color[] colours, Function[] falloffs)
           : this(points, ToColourShaderArray(colours), falloffs) { }

        public InterpolateMultipleShader(PointF[] points, ColourShader[] colours, Function[] falloffs)
        {
            if (points is null)
                throw new ArgumentNullException(nameof(points));
            if (colours is null)
                throw new ArgumentNullException(nameof(colours));
            if (falloffs is null)
                throw new ArgumentNullException(nameof(falloffs));

            // Lengths are checked only after the null checks. Null falloff entries are checked
            // after copying.
            if (points.Length == 0)
                throw new ArgumentException("At least one point is required.");
            if (points.Length != colours.Length)
                throw new ArgumentException("An equal amount of points and colours is required.");
            if (points.Length != falloffs.Length)
                throw new ArgumentException("An equal amount of points and falloffs is required.");

            _points = points.Duplicate();
            _colours = colours.Duplicate();
            _falloffs = falloffs.Duplicate();

            if (_falloffs.Any(eq => eq is null))
                throw new ArgumentException("Null falloff equations are not allowed.");
        }

        /// <summary>
        /// Converts each colour through ColourShader's explicit cast so plain colours can take part
        /// like any other shader.
        /// </summary>
        private static ColourShader[] ToColourShaderArray(Color[] colours)
        {
            var lst = new ColourShader[colours.Length];
            for (int i = 0; i < colours.Length; i++)
                lst[i] = (ColourShader)colours[i];
            return lst;
        }

        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            float r = 0;
            float g = 0;
            float b = 0;
            float a = 0;
            float weight = 0;

            // Distances are measured in ray coordinates, as floats.
            var pt = new PointF((float)ray.X, (float)ray.Y);
            for (int i = 0; i < _points.Length; i++)
            {
                float d = pt.Distance(_points[i]);
                double w = _falloffs[i].Y(d);

                // A NaN weight excludes the point without sampling its shader.
                if (!double.IsNaN(w))
                {
                    var c = _colours[i].ColourAt(ray, stack);
                    var fw = (float)w;

                    weight += fw;
                    r += fw * c.R;
                    g += fw * c.G;
                    b += fw * c.B;
                    a += fw * c.A;
                }
            }

            // An exact zero total, for example when every weight is NaN, means no point
            // contributes, so the layers below are sampled instead.
            if (weight.Equals(0f))
                return stack.ContinueAndSample(ray);

            // Weights 1 and 3 with red channels 0.2 and 0.6 give (0.2 + 1.8) / 4 = 0.5. Clipping
            // catches results outside 0..1 caused by negative weights.
            weight = 1f / weight;
            r = (r * weight).Clip(0f, 1f);
            g = (g * weight).Clip(0f, 1f);
            b = (b * weight).Clip(0f, 1f);
            a = (a * weight).Clip(0f, 1f);

            return new Color(r, g, b, a);
        }
    }
}
