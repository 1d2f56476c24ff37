using Eto.Drawing;
using Grasshopper.Extensions;
using System;

namespace Grasshopper.Imaging.Raycasting.Shaders
{
  public sealed class Transparency : ColourShader
  {
    private readonly ColourShader _fill;
    private readonly ValueShader _transparency;
    private readonly bool _combine;

    /// <summary>
    /// Shared fill background, so fills never see content beneath this shader.
    /// </summary>
    private static readonly IObjectStack _emptyStack = new EmptyStack(Colors.Transparent);

    public Transparency(ColourShader fill, ValueShader transparency, bool combine)
    {
      _fill = fill ?? throw new ArgumentNullException(nameof(fill));
      _transparency = transparency ?? throw new ArgumentNullException(nameof(transparency));
      _combine = combine;
    }

    /// <summary>
    /// The fill alpha is either replaced by or multiplied with the transparency value before
    /// resolving against the stack.
    /// </summary>
    public override Color ColourAt(Ray ray, IObjectStack stack)
    {
      // Get fill colour. Always empty, because this should always be at the background.
      var colour = _fill.ColourAt(ray, _emptyStack);

      // Get transparency at this pixel.
      var transparency = _transparency.ValueAt(ray, stack);

      // Multiply transparency if combining.
      if (_combine)
        colour.A *= transparency;
      else
        colour.A = transparency;

      // Resolve the output colour.
      return ResolveColour(colour, ray, stack);
    }
  }
}
