/*
 * Serves as the base for colour shaders that wrap another colour shader, kept in _basis for
 * derived classes to delegate to. A null basis throws at construction.
 */
using System;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public abstract class ColourShaderModifier : ColourShader
    {
        protected readonly ColourShader _basis;

        protected ColourShaderModifier(ColourShader basisShader)
        {
            _basis = basisShader ?? throw new ArgumentNullException(nameof(basisShader));
        }
    }
}
