/*
 * Maps a scalar field to a colour by blending between two fixed colours across a threshold band.
 * The constructor orders the thresholds so _value0 never exceeds _value1, swapping the colours
 * along with them, and stores the reciprocal of the band width. ColourAt samples the field and
 * returns an end colour outside the band or a linear blend inside it, then passes the result
 * through ResolveColour.
 */
using System;

using Eto.Drawing;

using Grasshopper2.Extensions;

namespace Grasshopper2.Imaging.Raycasting.Shaders;

public sealed class BiColourMap : ColourShader
{
   private readonly float _value0;
   private readonly float _value1;
   private readonly float _factor;
   private readonly Color _colour0;
   private readonly Color _colour1;
   private readonly ValueShader _field;

   public BiColourMap(ValueShader field, Color colour0, Color colour1, float threshold0 = 0.0F, float threshold1 = 1.0F)
   {
      _field = field ?? throw new ArgumentNullException(nameof(field));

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

      // Equal thresholds leave no interior band, because a value either at or below _value0 or at
      // or above _value1 takes an end colour; 0.5 only keeps the constructor from dividing by
      // zero.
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
         result = _colour0;
      }
      else if (value >= _value1)
      {
         result = _colour1;
      }
      else
      {
         // Example: thresholds 0.2 and 0.6 give _factor 2.5, so a value of 0.3 yields factor 0.25,
         // which is 75% _colour0 and 25% _colour1.
         float factor = (value - _value0) * _factor;
         float inverse = 1.0F - factor;

         float r = (_colour0.R * inverse + _colour1.R * factor).Clip(0.0F, 1.0F);
         float g = (_colour0.G * inverse + _colour1.G * factor).Clip(0.0F, 1.0F);
         float b = (_colour0.B * inverse + _colour1.B * factor).Clip(0.0F, 1.0F);
         float a = (_colour0.A * inverse + _colour1.A * factor).Clip(0.0F, 1.0F);

         result = new Color(r, g, b, a);
      }

      return ResolveColour(result, ray, stack);
   }
}
