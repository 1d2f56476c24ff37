/*
 * Blends between two child colour shaders according to a scalar field, using the same threshold
 * ordering and reciprocal band width as the two-colour map. Outside the band, only the child on
 * that side is evaluated for the ray. Inside the band, both children are sampled and their
 * channels are mixed linearly and clipped to 0..1. The result is returned directly, with no
 * ResolveColour step.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class BiShaderMap : ColourShader
{
   private readonly float _value0;
   private readonly float _value1;
   private readonly float _factor;
   private readonly ColourShader _colour0;
   private readonly ColourShader _colour1;
   private readonly ValueShader _field;

   public BiShaderMap(ValueShader field, ColourShader colour0, ColourShader colour1, float threshold0 = 0.0F, float threshold1 = 1.0F)
   {
      _field = field ?? throw new ArgumentNullException(nameof(field));

      // Both child shaders are required up front, because ColourAt calls them without null checks.
      if (colour0 == null) throw new ArgumentNullException(nameof(colour0));
      if (colour1 == null) throw new ArgumentNullException(nameof(colour1));

      if (threshold0 <= threshold1)
      {
         _value0 = threshold0;
         _value1 = threshold1;
         _colour0 = colour0;
         _colour1 = colour1;
      }
      else
      {
         _value0 = threshold1;
         _value1 = threshold0;
         _colour0 = colour1;
         _colour1 = colour0;
      }

      // With equal thresholds no value falls strictly between them, so 0.5 is just a finite
      // placeholder instead of a division by zero.
      if (_value0.Equals(_value1))
      {
         _factor = 0.5F;
      }
      else
      {
         _factor = 1.0F / (_value1 - _value0);
      }
   }

   public override Color ColourAt(Ray ray, IObjectStack stack)
   {
      float value = _field.ValueAt(ray, stack);

      Color result;
      if (value <= _value0)
      {
         result = _colour0.ColourAt(ray, stack);
      }
      else if (value >= _value1)
      {
         result = _colour1.ColourAt(ray, stack);
      }
      else
      {
         // Both children are sampled only in this branch, so a ray inside the band costs two child
         // evaluations while a ray outside costs one.
         var colour0 = _colour0.ColourAt(ray, stack);
         var colour1 = _colour1.ColourAt(ray, stack);

         // Example: thresholds 1 and 3 give _factor 0.5, so a value of 2.5 gives factor 0.75,
         // weighting colour1 three quarters.
         float factor = (value - _value0) * _factor;
         float inverse = 1.0F - factor;

         float r = (colour0.R * inverse + colour1.R * factor).Clip(0.0F, 1.0F);
         float g = (colour0.G * inverse + colour1.G * factor).Clip(0.0F, 1.0F);
         float b = (colour0.B * inverse + colour1.B * factor).Clip(0.0F, 1.0F);
         float a = (colour0.A * inverse + colour1.A * factor).Clip(0.0F, 1.0F);

         result = new Color(r, g, b, a);
      }

      return result;
   }
}
