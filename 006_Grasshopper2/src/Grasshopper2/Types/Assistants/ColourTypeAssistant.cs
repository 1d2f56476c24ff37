/*
 * Validates, formats, parses, sorts, picks and displays colour values for the generic type
 * machinery. Test, Format and Text all read channels by index from the colour's space: there are
 * three channels, plus a fourth for Cmyk, and the alpha value is held apart from them. Sort orders
 * colours by their perceived luminance after conversion to an Eto colour. Show wraps a value in a
 * private proxy that paints a swatch, the colour's text and, when one is close enough, the nearest
 * standard palette name.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Colour;
using Grasshopper2.UI;
using Grasshopper2.UI.ColourPicker;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Assistants
{
  using Colour = Grasshopper2.Types.Colour.Colour;

  /// <summary>
  /// Assistant for the <see cref="Colour"/> type.
  /// </summary>
  public sealed class ColourTypeAssistant : TypeAssistant<Colour>
  {
    /// <inheritdoc/>>
    public override IIcon Icon { get; } = StandardIcons.Parameters.Colour;

    /// <inheritdoc/>>
    public ColourTypeAssistant()
      : base("colour")
    {
    }

    /// <inheritdoc/>>
    public override Colour Copy(Colour instance)
    {
      // The same reference is returned, so the original and the "copy" are one object.
      return instance;
    }

    /// <inheritdoc/>>
    public override bool Test(Colour instance, out string invalidReason)
    {
      if (instance is null)
      {
        invalidReason = "Colour is undefined";
        return false;
      }

      // Channel labels only feed the reason text, so a Hsv colour with a bad second channel
      // reports "colour saturation channel".
      var chans = instance.Space switch
      {
        Space.Icon or Space.RgbLinear or Space.Rgb => new[] { "red", "green", "blue" },
        Space.Hsv                                 => new[] { "hue", "saturation", "value" },
        Space.Hsp or Space.Hsl                    => new[] { "hue", "saturation", "luminance" },
        Space.Yxy                                 => new[] { "luminance", "x", "y" },
        Space.Xyz                                 => new[] { "X", "Y", "Z" },
        Space.Lab or Space.Oklab                  => new[] { "luminance", "A", "B" },
        Space.Cmy                                 => new[] { "cyan", "magenta", "yellow", "key" },
        Space.Cmyk                                => new[] { "cyan", "magenta", "yellow", "key" },
        _                                           => new[] { "first", "second", "third", "fourth" },
      };


      // The builder collects channel descriptions, and any collected description makes the test
      // fail with that description as the reason.
      Sentence builder = new Sentence();

      Validity.Describe(builder, instance[0], "colour " + chans[0] + " channel");
      Validity.Describe(builder, instance[1], "colour " + chans[1] + " channel");
      Validity.Describe(builder, instance[2], "colour " + chans[2] + " channel");

      // The fourth channel is checked only for Cmyk; every other space is validated on three
      // channels plus alpha.
      if (instance.Space == Space.Cmyk)
      {
        Validity.Describe(builder, instance[3], "colour " + chans[3] + " channel");
      }

      Validity.Describe(builder, instance.Alpha, "colour alpha channel");

      invalidReason = builder.ToString();
      // A valid colour reports a null reason rather than an empty string.
      if (string.IsNullOrEmpty(invalidReason))
      {
        invalidReason = null;
        return true;
      }

      return false;
    }

    /// <inheritdoc/>>
    public override string DescribePrimary(Pear<Colour> pear)
    {
      return pear.Item.ToNamedString();
    }

    /// <inheritdoc/>>
    public override string DescribeSecondary(Pear<Colour> pear)
    {
      return pear.Item.Space.ToOfficialName();
    }

    /// <inheritdoc/>>
    public override string Format(Colour instance)
    {
      // Cmyk is converted to Cmy first, so the formatted text always carries exactly three channel
      // values.
      if (instance.Space == Space.Cmyk)
      {
        instance = instance.WithSpace(Space.Cmy);
      }

      string alpha = string.Empty;
      // Alpha is written only when the colour is translucent, with three decimals, e.g. ", 0.500".
      if (instance.Alpha < 1)
      {
        alpha = string.Format(", {0:0.000}", instance.Alpha);
      }

      string deg = string.Empty;
      string body;
      // Hue-based spaces mark their first channel with a degree sign: Hsv with channels 120, 0.5
      // and 1 at full alpha formats as the space name followed by "(120.000°, 0.500, 1.000)".
      switch (instance.Space)
      {
        case Space.Hsp:
        case Space.Hsl:
        case Space.Hsv:
          deg = "°";
          break;
      }

      body = string.Format("{0:0.000}{1}, {2:0.000}, {3:0.000}", instance[0], deg, instance[1], instance[2]);

      return instance.Space.ToName() + "(" + body + alpha + ")";
    }

    /// <inheritdoc/>>
    public override Result<Colour> Parse(string constructor, string text, Pear<Colour> existing)
    {
      return Interpret.Colour(Fragments.Create(text));
    }

    /// <inheritdoc/>>
    public override bool Same(Colour a, Colour b)
    {
      if (ReferenceEquals(a, b))
      {
        return true;
      }

      if (a is null || b is null)
      {
        return false;
      }

      return a.Equals(b);
    }

    /// <inheritdoc/>>
    public override int Sort(Colour a, Colour b)
    {
      // Nulls sort before every colour, and two null arguments compare equal through the reference
      // check.
      if (ReferenceEquals(a, b))
      {
        return 0;
      }

      if (a is null)
      {
        return -1;
      }

      if (b is null)
      {
        return 1;
      }

      return a.ToEto().GetLuminance().CompareTo(b.ToEto().GetLuminance());
    }

    /// <inheritdoc/>>
    public override Prose.Text Text(Colour instance)
    {
      // Three- and four-channel colours write each channel and then alpha as separate parts; any
      // other count falls back to the space name and the colour's own string.
      return instance.ChannelCount switch
      {
        3 => Prose.Text.Create("colour:", instance.Space.ToString(), instance[0], ",", instance[1], ",", instance[2], ",", instance.Alpha),
        4 => Prose.Text.Create("colour:", instance.Space.ToString(), instance[0], ",", instance[1], ",", instance[2], ",", instance[3], ",", instance.Alpha),
        _ => Prose.Text.Create("colour:", instance.Space.ToString(), ",", instance.ToString())
      };
    }

    /// <inheritdoc/>>
    public override bool Pick(Pear<Colour> existing, out Pear<Colour> pear)
    {
      // On cancel the caller gets back the original pear, which may still be null, because the
      // white default below only seeds the picker.
      pear = existing;

      if (existing is null)
      {
        existing = Pear<Colour>.Create(Colour.FromRgb(1, 1, 1));
      }

      var layout = PickerLayout.Maximum;
      var result = ColourPickerControl.ShowModal(existing.Item, layout, null);

      if (result is null)
      {
        return false;
      }

      // WithItem keeps the existing pear and swaps in the picked colour; when there was none, it
      // builds on the white default.
      pear = existing.WithItem(result);
      return true;
    }

    /// <inheritdoc/>
    public override IValueDisplay Show(Pear<Colour> pair)
    {
      if (pair is null)
      {
        return base.Show(pair);
      }

      return new Proxy(pair.Item);
    }

    private sealed class Proxy : IValueDisplay
    {
      public Proxy(Colour value)
      {
        Shade = value.ToEto();
        ABCD = value.ToString();

        // The palette difference picks the label: above 10 the name is dropped, from 1 to 10 it
        // gets a "~" prefix as an approximate match, and below 1 it is shown as an exact name.
        var nc = NamedPalette.StandardCorePalette.Find(Shade, out var diff);
        if (diff > 10)
        {
          Name = string.Empty;
        }
        else if (diff >= 1)
        {
          Name = "~" + nc.Name;
        }
        else
        {
          Name = nc.Name;
        }
      }

      private global::Eto.Drawing.Color Shade { get; }

      private string ABCD { get; }

      private string Name { get; }

      /// <inheritdoc/>
      public DisplayHeight Height => DisplayHeight.Compact;

      /// <inheritdoc/>
      void IValueDisplay.Draw(Context context, global::Eto.Drawing.Font font, global::Eto.Drawing.Color background, ValueDisplayFrame frame)
      {
        context.Graphics.FillRectangle(Shade, frame.Outer);
        var abcd = font.MeasureString(ABCD);
        var nameSize = font.MeasureString(Name);

        // Both text runs use a contrast colour derived from the swatch, so they stay readable on
        // dark and light fills; the name is drawn at half opacity to rank below the channel text.
        var contrast = Shade.Contrast(0.8f);
        frame.LayoutHorizontally(abcd, nameSize, out var abcdLocation, out var nameLocation);
        if (!string.IsNullOrWhiteSpace(ABCD))
        {
          context.Graphics.DrawText(font, contrast, abcdLocation.Location, ABCD);
        }

        if (!string.IsNullOrWhiteSpace(Name))
        {
          context.Graphics.DrawText(font, contrast.WithA(0.5f), nameLocation.Location, Name);
        }
      }
    }
  }
}
