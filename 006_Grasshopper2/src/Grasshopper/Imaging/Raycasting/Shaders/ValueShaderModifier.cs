/*
 * Abstract base for value shaders that wrap another value shader in _basis, which must be
 * non-null.
 */
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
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
