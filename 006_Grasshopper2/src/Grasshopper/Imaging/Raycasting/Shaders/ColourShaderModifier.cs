/*
 * Abstract base for colour shaders that wrap another colour shader, kept in _basis, which must be
 * non-null.
 */
using System;
using Eto.Drawing;

namespace Grasshopper.Imaging.Raycasting.Shaders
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
