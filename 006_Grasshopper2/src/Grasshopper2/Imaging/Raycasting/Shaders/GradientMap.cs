using System;

using Eto.Drawing;

using Grasshopper2.Types.Colour;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

/// <summary>
/// A class representing a <see cref="ColourShader"/> which uses a specified <see cref="ValueShader"/> to map a gradient.
/// </summary>
public sealed class GradientMap : ColourShader
{
   /// <summary>
   /// The field value is looked up in the gradient, and the result is passed through ResolveColour
   /// so that transparency can combine with the stack.
   /// </summary>
   private readonly Gradient    _gradient;
   private readonly ValueShader _field;

   /// <summary>
   /// Initializes a new instance of the <see cref="GradientMap"/> class.
   /// </summary>
   /// <param name="field"></param>
   /// <param name="gradient"></param>
   public GradientMap(ValueShader field, Gradient gradient)
   {
      _field    = field    ?? throw new ArgumentNullException(nameof(field));
      _gradient = gradient ?? throw new ArgumentNullException(nameof(gradient));
   }

   /// <inheritdoc />
   public override Color ColourAt(Ray ray, IObjectStack stack)
   {
      float value = _field.ValueAt(ray, stack);
      Color colour = _gradient.ColourAt(value);
      return ResolveColour(colour, ray, stack);
   }
}
