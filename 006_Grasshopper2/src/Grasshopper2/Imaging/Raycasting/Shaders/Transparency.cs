/*
 * Applies a value shader as the alpha of a colour shader. The alpha either replaces the fill's own
 * alpha or multiplies it, depending on the combine flag. The result is then resolved against the
 * real stack.
 */
using System;
using Eto.Drawing;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public sealed class Transparency : ColourShader
    {
        private readonly ColourShader _fill;
        private readonly ValueShader _transparency;
        private readonly bool _combine;

        public Transparency(ColourShader fill, ValueShader transparency, bool combine)
        {
            _fill = fill ?? throw new ArgumentNullException(nameof(fill));
            _transparency = transparency ?? throw new ArgumentNullException(nameof(transparency));
            _combine = combine;
        }

        /// <summary>
        /// Shared transparent stack, so the fill is evaluated without anything beneath it.
        /// </summary>
        private static readonly IObjectStack _emptyStack = new EmptyStack(Colors.Transparent);

        public override Color ColourAt(Ray ray, IObjectStack stack)
        {
            // The fill sees the empty stack, while the transparency shader below gets the real
            // one.
            var col = _fill.ColourAt(ray, _emptyStack);

            float t = _transparency.ValueAt(ray, stack);
            if (_combine)
            {
                // Multiplying keeps the fill's own alpha. For example, alpha 0.5 with t = 0.4
                // gives 0.2.
                col.A *= t;
            }
            else
            {
                col.A = t;
            }

            return ResolveColour(col, ray, stack);
        }
    }
}
