/*
 * Colours a scalar field: each ray's value from the field shader is looked up in the gradient, and
 * that colour goes through the base-class ResolveColour with the same ray and stack. Field and
 * gradient are both required and throw ArgumentNullException when null.
 */
using System;
using Grasshopper.Types.Colour;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class GradientMap : ColourShader
    {
        private readonly Gradient _gradient;
        private readonly ValueShader _field;

        /// <inheritdoc />
        public GradientMap(ValueShader field, Gradient gradient)
        {
            _field = field ?? throw new ArgumentNullException(nameof(field));
            _gradient = gradient ?? throw new ArgumentNullException(nameof(gradient));
        }

        /// <inheritdoc />
        public override Eto.Drawing.Color ColourAt(Ray ray, IObjectStack stack)
        {
            float alpha = _field.ValueAt(ray, stack);
            var colour = _gradient.ColourAt(alpha);
            return ResolveColour(colour, ray, stack);
        }
    }
}
