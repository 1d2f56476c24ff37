/*
 * Returns one fixed colour for every ray, after passing it through the base-class ResolveColour
 * with the ray and stack.
 */
using Eto.Drawing;

#nullable enable
namespace Grasshopper.Imaging.Raycasting.Shaders
{
    /// <inheritdoc />
    public sealed class ConstantColourShader : ColourShader
    {
        private readonly Color _colour;

        /// <inheritdoc />
        public ConstantColourShader(Color colour)
        {
            _colour = colour;
        }

        /// <inheritdoc />
        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            return ResolveColour(_colour, ray, stack);
        }
    }
}
