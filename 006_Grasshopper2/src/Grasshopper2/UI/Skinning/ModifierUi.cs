using System;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;

namespace Grasshopper2.UI.Skinning
{
  /// <summary>
  /// The modifiers a colour or a number can carry, one by one: their names, defaults, amounts,
  /// ranges and slider formats, found from the kind of modifier itself.
  /// </summary>
  internal static class ModifierUi
  {
    // The value a freshly added modifier starts from, by name.
    public static Modifier Create(string name)
    {
      // Mix and CopyHue start from opaque white. Operand returns the same white for modifiers that
      // have no operand.
      var white = ColourOperand.Constant(Colour.FromRgb(1.0, 1.0, 1.0, 1f));
      switch (name)
      {
        case "Luminance": return new Modifier.Luminance(-20);
        case "Saturation": return new Modifier.Saturation(25);
        case "Hue": return new Modifier.Hue(30);
        case "Contrast": return new Modifier.Contrast(30);
        case "Foreground": return new Modifier.Foreground(80);
        case "Opacity": return new Modifier.Opacity(60);
        case "Mix": return new Modifier.Mix(white, 50);
        case "CopyHue": return new Modifier.CopyHue(white);
        case "Scale": return new Modifier.Scale(100);
        case "Offset": return new Modifier.Offset(1);
        // Unknown names give null, so callers must check before use.
        default: return null;
      }
    }

    // The display name of a modifier, found from its kind.
    public static string Name(Modifier modifier)
    {
      return modifier is Modifier.Luminance ? "Luminance"
        : modifier is Modifier.Saturation ? "Saturation"
        : modifier is Modifier.Hue ? "Hue"
        : modifier is Modifier.Contrast ? "Contrast"
        : modifier is Modifier.Foreground ? "Foreground"
        : modifier is Modifier.Opacity ? "Opacity"
        : modifier is Modifier.Mix ? "Mix"
        : modifier is Modifier.CopyHue ? "Copy hue"
        : modifier is Modifier.Scale ? "Scale"
        : modifier is Modifier.Offset ? "Offset"
        : modifier.GetType().Name;
    }

    public static bool HasOperand(Modifier modifier)
    {
      return modifier is Modifier.Mix || modifier is Modifier.CopyHue;
    }

    public static bool HasAmount(Modifier modifier)
    {
      // CopyHue is the only modifier with no amount. Every other kind, including unlisted ones,
      // counts as having one.
      return !(modifier is Modifier.CopyHue);
    }

    public static ColourOperand Operand(Modifier modifier)
    {
      return modifier is Modifier.Mix m ? m.Operand
        : modifier is Modifier.CopyHue h ? h.Operand
        : ColourOperand.Constant(Colour.FromRgb(1.0, 1.0, 1.0, 1f));
    }

    public static Modifier WithOperand(Modifier modifier, ColourOperand operand)
    {
      // Mix keeps its percent when its operand changes. Kinds without an operand come back
      // unchanged.
      return modifier is Modifier.Mix m ? new Modifier.Mix(operand, m.Percent)
        : modifier is Modifier.CopyHue ? new Modifier.CopyHue(operand)
        : modifier;
    }

    public static double Amount(Modifier modifier)
    {
      return modifier is Modifier.Luminance l ? l.Percent
        : modifier is Modifier.Saturation s ? s.Percent
        : modifier is Modifier.Hue h ? h.Degrees
        : modifier is Modifier.Contrast c ? c.Percent
        : modifier is Modifier.Foreground f ? f.Percent
        : modifier is Modifier.Opacity o ? o.Percent
        : modifier is Modifier.Mix m ? m.Percent
        : modifier is Modifier.Scale sc ? sc.Percent
        : modifier is Modifier.Offset of ? of.Delta
        : 0;
    }

    // The modifier with a new amount — rounded to a whole number for all but `Offset`, which
    // keeps the value as given.
    public static Modifier WithAmount(Modifier modifier, double value)
    {
      // Midpoint rounding is to even, so 2.5 becomes 2 and 3.5 becomes 4.
      int whole = (int)Math.Round(value);
      return modifier is Modifier.Luminance ? new Modifier.Luminance(whole)
        : modifier is Modifier.Saturation ? new Modifier.Saturation(whole)
        : modifier is Modifier.Hue ? new Modifier.Hue(whole)
        : modifier is Modifier.Contrast ? new Modifier.Contrast(whole)
        : modifier is Modifier.Foreground ? new Modifier.Foreground(whole)
        : modifier is Modifier.Opacity ? new Modifier.Opacity(whole)
        : modifier is Modifier.Mix m ? new Modifier.Mix(m.Operand, whole)
        : modifier is Modifier.Scale ? new Modifier.Scale(whole)
        : modifier is Modifier.Offset ? new Modifier.Offset(value)
        : modifier;
    }

    public static (double minimum, double maximum) Range(Modifier modifier)
    {
      return modifier is Modifier.Luminance ? (-100, 100)
        : modifier is Modifier.Saturation ? (-100, 200)
        : modifier is Modifier.Hue ? (-180, 180)
        : modifier is Modifier.Contrast ? (-100, 100)
        : modifier is Modifier.Foreground ? (0, 100)
        : modifier is Modifier.Opacity ? (0, 100)
        : modifier is Modifier.Mix ? (0, 100)
        : modifier is Modifier.Scale ? (0, 300)
        : modifier is Modifier.Offset ? (-10, 10)
        : (0, 100);
    }

    public static int Decimals(Modifier modifier)
    {
      // This must agree with SliderFormat and WithAmount. Offset is the only kind with a
      // fractional amount.
      return modifier is Modifier.Offset ? 1 : 0;
    }

    // Luminance, saturation and contrast show their amount as a signed percentage, a hue as
    // signed degrees, `Offset` as a signed number with one decimal, and the rest as a plain
    // percentage. `{2}` is the slider's own value.
    public static string SliderFormat(Modifier modifier)
    {
      return modifier is Modifier.Luminance || modifier is Modifier.Saturation || modifier is Modifier.Contrast
        ? "{2:+0;-0;0}%"
        : modifier is Modifier.Hue ? "{2:+0;-0;0}°"
        : modifier is Modifier.Offset ? "{2:+0.0;-0.0;0.0}"
        : "{2:0}%";
    }

    // Every colour-valued modifier the widget offers, then every number-valued one.
    public static readonly string[] ColourModifiers = new[]
    {
      "Luminance", "Saturation", "Hue", "Contrast", "Foreground", "Opacity", "Mix", "CopyHue"
    };

    /// <summary>
    /// These names must match the cases in Create, or adding that modifier yields null.
    /// </summary>
    public static readonly string[] NumberModifiers = new[] { "Scale", "Offset" };
  }
}
