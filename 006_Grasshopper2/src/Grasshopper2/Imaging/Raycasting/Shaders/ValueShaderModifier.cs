/*
 * Serves as the base for value shaders that wrap another value shader, kept in _basis. A null
 * basis throws at construction.
 */
using System;

namespace Grasshopper2.Imaging.Raycasting.Shaders
{
    public abstract class ValueShaderModifier : ValueShader
    {
        protected readonly ValueShader _basis;

        protected ValueShaderModifier(ValueShader basisShader)
        {
            _basis = basisShader ?? throw new ArgumentNullException(nameof(basisShader));
        }
    }
}
