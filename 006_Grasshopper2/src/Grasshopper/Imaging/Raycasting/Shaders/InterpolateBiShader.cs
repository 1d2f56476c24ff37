/*
 * Two colour maps driven by a scalar field: at or below the lower threshold they give the first
 * colour or shader, at or above the upper the second, and in between a linear per-channel blend
 * with each channel clipped to [0,1]. BiColourMap blends two fixed colours and passes the result
 * through ResolveColour, while BiShaderMap blends the outputs of two colour shaders and returns
 * that blend directly. Both constructors put reversed thresholds in order by swapping thresholds
 * and colours together, and store the reciprocal of the threshold span for the blend.
 */
using System;
using Grasshopper.Extensions;
using Eto.Drawing;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <summary>
    /// This class interpolates between two constant colours.
    /// </summary>
    public sealed class BiColourMap : ColourShader
    {
        private readonly float _value0;
        private readonly float _value1;
        private readonly float _factor;
        private readonly Color _colour0;
        private readonly Color _colour1;
        private readonly ValueShader _field;

        /// <summary>
        /// Initialises a new instance of the <see cref="BiColourMap"/> class.
        /// </summary>
        /// <param name="field">Underlying field.</param>
        /// <param name="colour0">First colour.</param>
        /// <param name="colour1">Second colour.</param>
        /// <param name="threshold0">Upper threshold of the <paramref name="colour0"/> value range.</param>
        /// <param name="threshold1">Lower threshold of the <paramref name="colour1"/> value range.</param>
        public BiColourMap(ValueShader field, Color colour0, Color colour1, float threshold0 = 0.0f, float threshold1 = 1.0f)
        {
            _field = field ?? throw new ArgumentNullException(nameof(field));
            // Colours are swapped with their thresholds so each colour keeps its threshold while
            // _value0 <= _value1 holds. Example: thresholds 0.8 and 0.2 store _value0 0.2 with
            // colour1 and _value1 0.8 with colour0.
            if (threshold0 <= threshold1) {
                _value0 = threshold0;
                _value1 = threshold1;
                _colour0 = colour0;
                _colour1 = colour1;
            }
            else {
                _value0 = threshold1;
                _value1 = threshold0;
                _colour0 = colour1;
                _colour1 = colour0;
            }

            // Equal thresholds would divide by zero; the 0.5 factor is unused then, because any
            // non-NaN k is either <= _value0 or >= _value1.
            if (_value0.Equals(_value1)) {
                _factor = 0.5f;
            }
            else {
                _factor = 1.0f / (_value1 - _value0);
            }
        }

        /// <inheritdoc />
        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            float k = _field.ValueAt(ray, stack);
            Color colour;
            // Comparisons are inclusive, so k exactly on a threshold takes the pure colour.
            if (k <= _value0) {
                colour = _colour0;
            }
            else if (k >= _value1) {
                colour = _colour1;
            }
            else {
                // Example: thresholds 0 and 1 with k 0.25 give a 0.25 and b 0.75, so each channel
                // is 75% colour0 plus 25% colour1.
                float a = (k - _value0) * _factor;
                float b = 1.0f - a;
                float r = (_colour0.R * b + _colour1.R * a).Clip(0.0f, 1.0f);
                float g = (_colour0.G * b + _colour1.G * a).Clip(0.0f, 1.0f);
                float bl = (_colour0.B * b + _colour1.B * a).Clip(0.0f, 1.0f);
                float al = (_colour0.A * b + _colour1.A * a).Clip(0.0f, 1.0f);
                colour = new Color(r, g, bl, al);
            }
            // Only this fixed-colour map calls ResolveColour; BiShaderMap returns its blended
            // colour as is.
            return ResolveColour(colour, ray, stack);
        }
    }

    /// <summary>
    /// This class interpolates between two whole shaders.
    /// </summary>
    public sealed class BiShaderMap : ColourShader
    {
        private readonly float _value0;
        private readonly float _value1;
        private readonly float _factor;
        private readonly ColourShader _colour0;
        private readonly ColourShader _colour1;
        private readonly ValueShader _field;

        /// <summary>
        /// Initialises a new instance of the <see cref="BiShaderMap"/> class.
        /// </summary>
        /// <param name="field">Underlying field.</param>
        /// <param name="colour0">First shader.</param>
        /// <param name="colour1">Second shader.</param>
        /// <param name="threshold0">Upper threshold of the <paramref name="colour0"/> value range.</param>
        /// <param name="threshold1">Lower threshold of the <paramref name="colour1"/> value range.</param>
        public BiShaderMap(ValueShader field, ColourShader colour0, ColourShader colour1, float threshold0 = 0.0f, float threshold1 = 1.0f)
        {
            _field = field ?? throw new ArgumentNullException(nameof(field));
            // Both shaders are checked before the swap below decides which field each is stored
            // in.
            if (colour0 == null) {
                throw new ArgumentNullException(nameof(colour0));
            }
            if (colour1 == null) {
                throw new ArgumentNullException(nameof(colour1));
            }

            if (threshold0 <= threshold1) {
                _value0 = threshold0;
                _value1 = threshold1;
                _colour0 = colour0;
                _colour1 = colour1;
            }
            else {
                _value0 = threshold1;
                _value1 = threshold0;
                _colour0 = colour1;
                _colour1 = colour0;
            }

            if (_value0.Equals(_value1)) {
                _factor = 0.5f;
            }
            else {
                _factor = 1.0f / (_value1 - _value0);
            }
        }

        /// <inheritdoc />
        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            float k = _field.ValueAt(ray, stack);
            Color colour;
            // Outside the blend band only one shader is evaluated; inside it, both are sampled for
            // the same ray.
            if (k <= _value0) {
                colour = _colour0.ColourAt(ray, stack);
            }
            else if (k >= _value1) {
                colour = _colour1.ColourAt(ray, stack);
            }
            else {
                var c0 = _colour0.ColourAt(ray, stack);
                var c1 = _colour1.ColourAt(ray, stack);
                float a = (k - _value0) * _factor;
                float b = 1.0f - a;
                float r = (c0.R * b + c1.R * a).Clip(0.0f, 1.0f);
                float g = (c0.G * b + c1.G * a).Clip(0.0f, 1.0f);
                float bl = (c0.B * b + c1.B * a).Clip(0.0f, 1.0f);
                float al = (c0.A * b + c1.A * a).Clip(0.0f, 1.0f);
                colour = new Color(r, g, bl, al);
            }
            return colour;
        }
    }
}
