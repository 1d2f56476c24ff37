/*
 * Blends Eto colours into a weighted average: Add sums each channel times its weight along with
 * the weight total, and Result divides by that total. With Linearise set, RGB is mixed in linear
 * space and converted back, while alpha is averaged unconverted.
 */
using System;
using Eto.Drawing;
using Grasshopper2.Extensions;

namespace Grasshopper2.Types.Colour;

public class ColourMixture
{
  private float _r;
  private float _g;
  private float _b;
  private float _a;
  private float _w;

  public ColourMixture(bool linearise)
  {
    Linearise = linearise;
  }

  public bool Linearise { get; }

  public global::Eto.Drawing.Color Result
  {
    get
    {
      float w = _w;
      // A zero total weight, as before any Add, returns transparent rather than dividing by zero.
      if (w.Equals(0f))
      {
        return Colors.Transparent;
      }

      float rr = _r / _w;
      float gg = _g / _w;
      float bb = _b / _w;
      float a = _a / _w;
      if (Linearise)
      {
        ColourConversions.RgbLinear_RgbStandard(rr, gg, bb, out rr, out gg, out bb);
      }
      return new global::Eto.Drawing.Color(rr, gg, bb, a);
    }
  }

  public void Add(global::Eto.Drawing.Color rgb, float weight)
  {
    float r = rgb.R;
    float g = rgb.G;
    float b = rgb.B;
    float a = rgb.A;
    if (Linearise)
    {
      ColourConversions.RgbStandard_RgbLinear(r, g, b, out r, out g, out b);
    }
    // For example, without linearising, white at weight 1 plus black at weight 3 gives 0.25 grey.
    _r += r * weight;
    _g += g * weight;
    _b += b * weight;
    _a += a * weight;
    _w += weight;
  }
}
