using Eto.Drawing;
using System;
using System.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Colour;

/// <summary>
/// Data structure used to represent a colour in one of 12 colour spaces (RGB is the usual .NET Color structure).<br/>
/// Also includes a Special colour space for internal use within Grasshopper.
/// </summary>
[IoId("0C4E3EB0-C3B4-48FE-9367-BB4402CF6471")]
public sealed class Colour : IStorable, IEquatable<Colour>
{
  /// <summary>
  /// Channels are stored raw in whatever space Space names; their meaning depends on that space. In
  /// Icon space only the fourth channel is used, holding the SpecialColour value.
  /// </summary>
  private readonly double _0;
  private readonly double _1;
  private readonly double _2;
  private readonly double _3;
  public const string NameRGB = "RGB";
  public const string NameSRGB = "sRGB";
  public const string NameRGBLinear = "linRGB";
  public const string NameHSV = "HSV";
  public const string NameHSL = "HSL";
  public const string NameHSP = "HSP";
  public const string NameCMY = "CMY";
  public const string NameCMYK = "CMYK";
  public const string NameLAB = "Lab";
  public const string NameOKLAB = "Oklab";
  public const string NameXYZ = "XYZ";
  public const string NameYXY = "Yxy";
  public const string NameIcon = "Icon";
  public const string OfficialNameRGB = "RGB";
  public const string OfficialNameSRGB = "Standard RGB";
  public const string OfficialNameRGBLinear = "Linear RGB";
  public const string OfficialNameHSV = "HSV";
  public const string OfficialNameHSL = "HSL";
  public const string OfficialNameHSP = "H*SP";
  public const string OfficialNameCMY = "CMY";
  public const string OfficialNameCMYK = "CMYK";
  public const string OfficialNameLAB = "CIE-L*a*b*";
  public const string OfficialNameOKLAB = "Oklab";
  public const string OfficialNameXYZ = "CIE-XYZ";
  public const string OfficialNameYXY = "CIE-Yxy";
  public const string OfficialNameIcon = "G2-Icon";

  /// <summary>
  /// Used internally within Grasshopper2; no validation is done on the channels.
  /// </summary>
  internal Colour(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    Space = space;
    _0 = c0;
    _1 = c1;
    _2 = c2;
    _3 = c3;
    // Alpha is always clipped, even though channels are not, so every instance keeps alpha in [0,
    // 1].
    Alpha = alpha.Clip(0f, 1f);
  }

  /// <summary>
  /// Implicit cast operator from an Eto colour to a Grasshopper2 colour. Note colour space information will be lost if this conversion is used.
  /// </summary>
  public static implicit operator Colour(global::Eto.Drawing.Color eto)
  {
    return FromEto(eto);
  }

  /// <summary>
  /// Implicit cast operator from a System.Drawing colour to a Grasshopper2 colour. Note colour space information will be lost if this conversion is used.
  /// </summary>
  public static implicit operator Colour(System.Drawing.Color gdi)
  {
    return FromGdi(gdi);
  }

  /// <summary>
  /// Converts an Eto colour to a Grasshopper colour (this always defaults to the RGB colour space).
  /// </summary>
  public static Colour FromEto(global::Eto.Drawing.Color colour)
  {
    // Eto colours that match a special interface colour become Icon colours rather than RGB, so a
    // round trip through Eto can change the space.
    var special = ColourExtensionMethods.TryParseSpecialColour(colour);
    if (special != SpecialColour.None)
    {
      return Colour.FromSpecial(special);
    }
    return Colour.FromRgb(colour.R, colour.G, colour.B, colour.A);
  }

  /// <summary>
  /// Converts a System.Drawing colour to a Grasshopper colour (this always defaults to the RGB colour space).
  /// </summary>
  public static Colour FromGdi(System.Drawing.Color colour)
  {
    return FromEto(colour.ToEto());
  }

  /// <summary>
  /// Constructs a colour from red/green/blue channels.
  /// </summary>
  public static Colour FromRgb(double red, double green, double blue, float alpha = 1.0f)
  {
    return new(Space.Rgb, red, green, blue, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from linear red/green/blue channels.
  /// </summary>
  public static Colour FromRgbLinear(double red, double green, double blue, float alpha = 1.0f)
  {
    return new(Space.RgbLinear, red, green, blue, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from Hsl channels.<para/>
  /// Hue is typically in the domain [0, 360).
  /// </summary>
  public static Colour FromHsl(double hue, double saturation, double luminance, float alpha = 1.0f)
  {
    return new(Space.Hsl, hue, saturation, luminance, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from Hsv channels.<para/>
  /// Hue is typically in the domain [0, 360).
  /// </summary>
  public static Colour FromHsv(double hue, double saturation, double value, float alpha = 1.0f)
  {
    return new(Space.Hsv, hue, saturation, value, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from Hsp channels.<para/>
  /// Hue is typically in the domain [0, 360).
  /// </summary>
  public static Colour FromHsp(double hue, double saturation, double luminance, float alpha = 1.0f)
  {
    return new(Space.Hsp, hue, saturation, luminance, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from CMY channels.
  /// </summary>
  public static Colour FromCmy(double cyan, double magenta, double yellow, float alpha = 1.0f)
  {
    return new(Space.Cmy, cyan, magenta, yellow, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from CMYK channels.
  /// </summary>
  public static Colour FromCmyk(double cyan, double magenta, double yellow, double key, float alpha = 1.0f)
  {
    return new(Space.Cmyk, cyan, magenta, yellow, key, alpha);
  }

  /// <summary>
  /// Constructs a colour from XYZ channels.
  /// </summary>
  public static Colour FromXyz(double x, double y, double z, float alpha = 1.0f)
  {
    return new(Space.Xyz, x, y, z, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from Yxy channels.
  /// </summary>
  public static Colour FromYxy(double Y, double x, double y, float alpha = 1.0f)
  {
    return new(Space.Yxy, Y, x, y, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from Lab channels.
  /// </summary>
  public static Colour FromLab(double L, double a, double b, float alpha = 1.0f)
  {
    return new(Space.Lab, L, a, b, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from Oklab channels.
  /// </summary>
  public static Colour FromOklab(double L, double a, double b, float alpha = 1.0f)
  {
    return new(Space.Oklab, L, a, b, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour from Oklch channels.
  /// </summary>
  public static Colour FromOklch(double L, double chroma, double hue, float alpha = 1.0f)
  {
    // Oklch has no space of its own; it is converted at once to Oklab, so the result reports
    // Space.Oklab and prints as Oklab.
    Grasshopper2.Types.Colour.ColourConversions.Oklch_Oklab(chroma, hue, out var a, out var b);
    return new(Space.Oklab, L, a, b, 0.0, alpha);
  }

  /// <summary>
  /// Constructs a colour with the corresponding special Grasshopper colour.
  /// </summary>
  public static Colour FromSpecial(SpecialColour specialColour)
  {
    if (specialColour == SpecialColour.None)
    {
      throw new ArgumentException($"The {nameof(specialColour)} argument may not be '{nameof(SpecialColour.None)}'.");
    }
    // The special colour is kept as a double in the fourth channel; the first three channels are
    // zero and alpha is always 1.
    return new(Space.Icon, 0.0, 0.0, 0.0, (double)specialColour, 1.00f);
  }

  /// <summary>
  /// De-serialisation constructor.
  /// </summary>
  public Colour(IReader reader)
  {
    // Channels are read in the same order and with the same keys that Store writes; changing
    // either breaks files already saved.
    _0 = reader.Number64(new("Channel", 0));
    _1 = reader.Number64(new("Channel", 1));
    _2 = reader.Number64(new("Channel", 2));
    _3 = reader.Number64(new("Channel", 3));
    Alpha = reader.Number32("Alpha").Clip(0.0f, 1.0f);
    // The space integer is cast without validation, so an unknown value only fails later, in
    // WithSpace or ToString.
    Space = (Space)reader.Integer32("Space");
  }

  void IStorable.Store(IWriter writer)
  {
    writer.Number64(new("Channel", 0), _0);
    writer.Number64(new("Channel", 1), _1);
    writer.Number64(new("Channel", 2), _2);
    writer.Number64(new("Channel", 3), _3);
    writer.Number32("Alpha", Alpha);
    // The Space enum is stored as its integer value, so reordering or renumbering the enum changes
    // the meaning of saved colours.
    writer.Integer32("Space", (int)Space);
  }

  #region operators
  public static bool operator ==(Colour? a, Colour? b)
  {
    if (ReferenceEquals(a, b)) { return true; }
    if (a is null || b is null) { return false; }
    if (a.Space != b.Space) { return false; }
    if (a.Alpha != b.Alpha) { return false; }
    // Only the first ChannelCount channels are compared, so a leftover value in the unused fourth
    // channel of a three-channel colour does not affect equality.
    for (int i = 0; i < a.ChannelCount; i++)
    {
      if (a[i] != b[i]) { return false; }
    }
    return true;
  }

  public static bool operator !=(Colour? a, Colour? b)
  {
    // This is kept as the exact negation of ==; change both together.
    if (ReferenceEquals(a, b)) { return false; }
    if (a is null || b is null) { return true; }
    if (a.Space != b.Space) { return true; }
    if (a.Alpha != b.Alpha) { return true; }
    for (int i = 0; i < a.ChannelCount; i++)
    {
      if (a[i] != b[i])
      {
        return true;
      }
    }
    return false;
  }

  public static Colour operator +(Colour a, Colour b)
  {
    // All arithmetic works in linear light, so operands in any space are converted first and the
    // result is always RgbLinear. The left operand's alpha is kept and the right one's ignored.
    a = a.WithSpace(Space.RgbLinear);
    b = b.WithSpace(Space.RgbLinear);
    // Results are not clipped, so sums can exceed 1 and differences can go negative.
    double r = a[0] + b[0];
    double g = a[1] + b[1];
    double bb = a[2] + b[2];
    return new(Space.RgbLinear, r, g, bb, 0.0, a.Alpha);
  }

  public static Colour operator -(Colour a, Colour b)
  {
    a = a.WithSpace(Space.RgbLinear);
    b = b.WithSpace(Space.RgbLinear);
    double r = a[0] - b[0];
    double g = a[1] - b[1];
    double bb = a[2] - b[2];
    return new(Space.RgbLinear, r, g, bb, 0.0, a.Alpha);
  }

  public static Colour operator *(Colour a, Colour b)
  {
    a = a.WithSpace(Space.RgbLinear);
    b = b.WithSpace(Space.RgbLinear);
    double r = a[0] * b[0];
    double g = a[1] * b[1];
    double bb = a[2] * b[2];
    return new(Space.RgbLinear, r, g, bb, 0.0, a.Alpha);
  }

  public static Colour operator /(Colour a, Colour b)
  {
    a = a.WithSpace(Space.RgbLinear);
    b = b.WithSpace(Space.RgbLinear);
    // Division is defined as a screen blend, not as a quotient: 1 - (1 - a)(1 - b). For example,
    // 0.5 and 0.5 give 1 - 0.25 = 0.75.
    double r = 1.0 - (1.0 - a[0]) * (1.0 - b[0]);
    double g = 1.0 - (1.0 - a[1]) * (1.0 - b[1]);
    double bb = 1.0 - (1.0 - a[2]) * (1.0 - b[2]);
    return new(Space.RgbLinear, r, g, bb, 0.0, a.Alpha);
  }

  public static Colour operator +(Colour a, double b)
  {
    a = a.WithSpace(Space.RgbLinear);
    double r = a[0] + b;
    double g = a[1] + b;
    double bb = a[2] + b;
    return new(Space.RgbLinear, r, g, bb, 0.0, a.Alpha);
  }

  public static Colour operator -(Colour a, double b)
  {
    a = a.WithSpace(Space.RgbLinear);
    double r = a[0] - b;
    double g = a[1] - b;
    double bb = a[2] - b;
    return new(Space.RgbLinear, r, g, bb, 0.0, a.Alpha);
  }

  public static Colour operator *(Colour a, double b)
  {
    a = a.WithSpace(Space.RgbLinear);
    double r = a[0] * b;
    double g = a[1] * b;
    double bb = a[2] * b;
    return new(Space.RgbLinear, r, g, bb, 0.0, a.Alpha);
  }

  public static Colour operator /(Colour a, double b)
  {
    a = a.WithSpace(Space.RgbLinear);
    // The scalar form uses the same screen formula, so dividing by 1 gives 1 and dividing by 0
    // leaves the colour unchanged.
    double r = 1.0 - (1.0 - a[0]) * (1.0 - b);
    double g = 1.0 - (1.0 - a[1]) * (1.0 - b);
    double bb = 1.0 - (1.0 - a[2]) * (1.0 - b);
    return new(Space.RgbLinear, r, g, bb, 0.0, a.Alpha);
  }

  public static Colour operator +(double a, Colour b)
  {
    b = b.WithSpace(Space.RgbLinear);
    double r = a + b[0];
    double g = a + b[1];
    double bb = a + b[2];
    return new(Space.RgbLinear, r, g, bb, 0.0, b.Alpha);
  }

  public static Colour operator -(double a, Colour b)
  {
    b = b.WithSpace(Space.RgbLinear);
    double r = a - b[0];
    double g = a - b[1];
    double bb = a - b[2];
    return new(Space.RgbLinear, r, g, bb, 0.0, b.Alpha);
  }

  public static Colour operator *(double a, Colour b)
  {
    b = b.WithSpace(Space.RgbLinear);
    double r = a * b[0];
    double g = a * b[1];
    double bb = a * b[2];
    return new(Space.RgbLinear, r, g, bb, 0.0, b.Alpha);
  }

  public static Colour operator /(double a, Colour b)
  {
    b = b.WithSpace(Space.RgbLinear);
    // Same screen blend with the scalar on the left; the result is symmetric, so a / c equals c /
    // a.
    double r = 1.0 - (1.0 - a) * (1.0 - b[0]);
    double g = 1.0 - (1.0 - a) * (1.0 - b[1]);
    double bb = 1.0 - (1.0 - a) * (1.0 - b[2]);
    return new(Space.RgbLinear, r, g, bb, 0.0, b.Alpha);
  }

  public static Colour operator -(Colour a)
  {
    a = a.WithSpace(Space.RgbLinear);
    // Negation produces negative linear channels and does not invert the colour.
    double r = -a[0];
    double g = -a[1];
    double bb = -a[2];
    return new(Space.RgbLinear, r, g, bb, 0.0, a.Alpha);
  }
  #endregion

  /// <summary>
  /// Equals method handling arbitrary objects.
  /// </summary>
  public override bool Equals(object? obj)
  {
    var other = obj as Colour;
    // Equality requires the same space; an RGB colour and its HSV equivalent are not equal.
    return other is not null && Equals(other);
  }

  /// <summary>
  /// Equals method handling Eto colours.
  /// </summary>
  public bool Equals(global::Eto.Drawing.Color other)
  {
    // The Eto colour goes through FromEto, so it may become an Icon colour and then match only
    // Icon colours.
    return Equals(Colour.FromEto(other));
  }

  /// <summary>
  /// Equals method handling Grasshopper2 colours.
  /// </summary>
  public bool Equals(Colour? other)
  {
    if (other is null) { return false; }
    if (Space != other.Space) { return false; }
    for (int i = 0; i < ChannelCount; i++)
    {
      // Equals uses double.Equals, so NaN channels count as equal here, while == uses != and
      // treats NaN as unequal.
      if (!this[i].Equals(other[i])) { return false; }
    }
    if (!Alpha.Equals(other.Alpha)) { return false; }
    return true;
  }

  public override int GetHashCode()
  {
    // The hash comes from the rounded text form. Equal colours always print the same, so this is
    // consistent with Equals, but colours that differ below the printed precision collide.
    return this.ToString().GetHashCode();
  }

  /// <summary>
  /// The space in which this colour is described.<br/>
  /// The space can always be changed using the <see cref="WithSpace(Space)"/> method.
  /// </summary>
  public Space Space { get; }

  /// <summary>
  /// Number of functional colour channels in this colour space.
  /// </summary>
  public int ChannelCount
  {
    get
    {
      // CMYK needs the key channel and Icon needs the fourth channel for its special colour; all
      // other spaces use three.
      if (Space == Space.Cmyk) { return 4; }
      if (Space == Space.Icon) { return 4; }
      return 3;
    }
  }

  /// <summary>
  /// Indexer by channel. The index must be in the interval [0, <see cref="ChannelCount"/>).
  /// </summary>
  public double this[int index]
  {
    get
    {
      // Index 3 is readable in every space, even where ChannelCount is 3; it then returns the
      // stored fourth value, usually 0.
      if (index < 0)
      {
        throw new IndexOutOfRangeException($"Channel index may not be negative.");
      }
      if (index == 0) { return _0; }
      if (index == 1) { return _1; }
      if (index == 2) { return _2; }
      if (index == 3) { return _3; }
      throw new IndexOutOfRangeException($"Channel index may not exceed 3.");
    }
  }

  ///<summary>
  ///Transparency in the interval [0, 1].
  ///</summary>
  public float Alpha { get; }

  /// <summary>
  /// Coerces the alpha transparency to be in the domain [0, 1]. NaN will map to zero.
  /// </summary>
  public Colour WithAlpha(float newAlpha)
  {
    newAlpha = newAlpha.Clip(0f, 1f);
    // Returns the same instance when the alpha does not change, avoiding an allocation.
    if (Alpha.Equals(newAlpha)) { return this; }
    return new(Space, _0, _1, _2, _3, newAlpha);
  }

  /// <summary>
  /// Returns a colour with the supplied channels in the current space.
  /// No clipping/validity checks are done on the channel values.
  /// </summary>
  public Colour WithChannels(params double[] channels)
  {
    // At least three values are required; an array with more than four ignores the extra values,
    // and any length other than four sets the fourth channel to 0.
    double c0 = channels[0];
    double c1 = channels[1];
    double c2 = channels[2];
    double c3 = channels.Length == 4 ? channels[3] : 0.0;
    return new(Space, c0, c1, c2, c3, Alpha);
  }

  /// <summary>
  /// Returns a colour in a different colour space.
  /// </summary>
  public Colour WithSpace(Space targetSpace)
  {
    // When the space already matches, the same instance is returned and no conversion runs.
    if (Space == targetSpace) { return this; }

    // Special colour: convert to RGB and recurse, or to Icon (via RGB + nearest specials)
    if (Space == Space.Icon)
    {
      // Truncates the fourth channel to recover the special colour index.
      var index = (int)_3;
      var specialColourIsDefined = Enum.IsDefined(typeof(SpecialColour), index);
      if (specialColourIsDefined)
      {
        var specialColour = (SpecialColour)index;
        if (specialColour != SpecialColour.None)
        {
          var systemColor = specialColour.UiColour();
          // The special index is carried in the fourth channel of the temporary RGB colour, so
          // converting back to Icon finds an exact match instead of the nearest colour.
          var tmpColor = new Colour(
            Space.Rgb,
            systemColor.R,
            systemColor.G,
            systemColor.B,
            (double)specialColour,//retain the original special colour info
            1.0f
          );
          // This recursion ends because the temporary colour is RGB, not Icon.
          return tmpColor.WithSpace(targetSpace);
        }
      }
      //neeed to start in RGB
      var tmpRgb = new Colour(
        Space.Rgb,
        _0,
        _1,
        _2,
        _3,
        Alpha
      );
      return tmpRgb.WithSpace(targetSpace);
    }
    // Every non-Icon space reaches Icon through this branch, and it always yields a valid special
    // colour, using Error as the last resort.
    if (targetSpace == Space.Icon)
    {
      //Try exact match first
      var index = (int)_3;
      // Only RGB colours made from a special colour carry an index here; in other spaces the
      // fourth channel is usually 0 or a CMYK key, and a key value that happens to cast to a
      // defined index would match.
      var specialColourIsDefined = Enum.IsDefined(typeof(SpecialColour), index);
      if (specialColourIsDefined)
      {
        var specialColour = (SpecialColour)index;
        if (specialColour != SpecialColour.None)
        {
          return Colour.FromSpecial(specialColour);
        }
      }

      //If exact match from eto fails, use nearest special colour.
      var od = ColourExtensionMethods.TryParseSpecialColour(ToEto());
      return od != SpecialColour.None
        ? Colour.FromSpecial(od)
        : Colour.FromSpecial(SpecialColour.Error);
    }

    // Every space converts through a hub: standard RGB for most, XYZ for Lab and Yxy, and linear
    // RGB for Oklab. Each private helper converts its input to that hub before calling the next
    // one.
    return Space switch
    {
      Space.Rgb => WithSpaceFromRgb(targetSpace, _0, _1, _2, _3, Alpha),
      Space.RgbLinear => WithSpaceFromRgbLinear(targetSpace, _0, _1, _2, _3, Alpha),
      Space.Cmy => WithSpaceFromCmy(targetSpace, _0, _1, _2, _3, Alpha),
      Space.Cmyk => WithSpaceFromCmyk(targetSpace, _0, _1, _2, _3, Alpha),
      Space.Hsl => WithSpaceFromHsl(targetSpace, _0, _1, _2, _3, Alpha),
      Space.Hsv => WithSpaceFromHsv(targetSpace, _0, _1, _2, _3, Alpha),
      Space.Hsp => WithSpaceFromHsp(targetSpace, _0, _1, _2, _3, Alpha),
      Space.Xyz => WithSpaceFromXyz(targetSpace, _0, _1, _2, _3, Alpha),
      Space.Lab => WithSpaceFromLab(targetSpace, _0, _1, _2, _3, Alpha),
      Space.Oklab => WithSpaceFromOklab(targetSpace, _0, _1, _2, _3, Alpha),
      Space.Yxy => WithSpaceFromYxy(targetSpace, _0, _1, _2, _3, Alpha),
      _ => throw new IndexOutOfRangeException($"Unknown colour space: {Space}"),
    };
  }

  private static Colour WithSpaceFromRgb(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    switch (space)
    {
      case Space.Rgb:
        return new(space, c0, c1, c2, c3, alpha);
      case Space.RgbLinear:
        // The fourth channel is passed through unchanged, which is how the special index survives
        // the RGB step in an Icon conversion.
        ColourConversions.RgbStandard_RgbLinear(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Cmy:
        ColourConversions.Rgb_Cmy(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Cmyk:
        ColourConversions.Rgb_Cmyk(c0, c1, c2, out c0, out c1, out c2, out var kk);
        // CMYK is the only target that replaces the fourth channel, using the computed key.
        return new(space, c0, c1, c2, kk, alpha);
      case Space.Hsl:
        ColourConversions.Rgb_Hsl(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Hsv:
        ColourConversions.Rgb_Hsv(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Hsp:
        ColourConversions.Rgb_Hsp(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Xyz:
        ColourConversions.Rgb_Xyz(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Lab:
        ColourConversions.Rgb_Xyz(c0, c1, c2, out c0, out c1, out c2);
        ColourConversions.Xyz_Lab(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Oklab:
        ColourConversions.RgbStandard_RgbLinear(c0, c1, c2, out c0, out c1, out c2);
        ColourConversions.RgbLinear_Oklab(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Yxy:
        ColourConversions.Rgb_Xyz(c0, c1, c2, out c0, out c1, out c2);
        ColourConversions.Xyz_Yxy(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      default:
        throw new IndexOutOfRangeException($"Unknown colour space: {space}");
    }
  }

  private static Colour WithSpaceFromRgbLinear(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    ColourConversions.RgbLinear_RgbStandard(c0, c1, c2, out c0, out c1, out c2);
    return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
  }

  private static Colour WithSpaceFromCmy(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    ColourConversions.Cmy_Rgb(c0, c1, c2, out c0, out c1, out c2);
    return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
  }

  private static Colour WithSpaceFromCmyk(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    ColourConversions.Cmyk_Rgb(c0, c1, c2, c3, out c0, out c1, out c2);
    // The key is used up in producing RGB, so the fourth channel is reset to 0 before converting
    // further.
    return WithSpaceFromRgb(space, c0, c1, c2, default, alpha);
  }

  private static Colour WithSpaceFromHsv(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    ColourConversions.Hsv_Rgb(c0, c1, c2, out c0, out c1, out c2);
    return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
  }

  private static Colour WithSpaceFromHsl(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    ColourConversions.Hsl_Rgb(c0, c1, c2, out c0, out c1, out c2);
    return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
  }

  private static Colour WithSpaceFromHsp(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    ColourConversions.Hsp_Rgb(c0, c1, c2, out c0, out c1, out c2);
    return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
  }

  /// <summary>
  /// Lab and Yxy targets stay in XYZ and never go through RGB; all other targets go to RGB first.
  /// </summary>
  private static Colour WithSpaceFromXyz(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    switch (space)
    {
      case Space.Xyz:
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Lab:
        ColourConversions.Xyz_Lab(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      case Space.Yxy:
        ColourConversions.Xyz_Yxy(c0, c1, c2, out c0, out c1, out c2);
        return new(space, c0, c1, c2, c3, alpha);
      default:
        ColourConversions.Xyz_Rgb(c0, c1, c2, out c0, out c1, out c2);
        return WithSpaceFromRgb(space, c0, c1, c2, c3, alpha);
    }
  }

  private static Colour WithSpaceFromLab(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    ColourConversions.Lab_Xyz(c0, c1, c2, out c0, out c1, out c2);
    return WithSpaceFromXyz(space, c0, c1, c2, c3, alpha);
  }

  private static Colour WithSpaceFromOklab(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    // The early return avoids a lossy round trip through linear RGB when no conversion is needed.
    if (space == Space.Oklab)
    {
      return new(space, c0, c1, c2, c3, alpha);
    }
    ColourConversions.Oklab_RgbLinear(c0, c1, c2, out c0, out c1, out c2);
    return WithSpaceFromRgbLinear(space, c0, c1, c2, c3, alpha);
  }

  private static Colour WithSpaceFromYxy(Space space, double c0, double c1, double c2, double c3, float alpha)
  {
    ColourConversions.Yxy_Xyz(c0, c1, c2, out c0, out c1, out c2);
    return WithSpaceFromXyz(space, c0, c1, c2, c3, alpha);
  }

  /// <summary>
  /// Converts a colour to an <see cref="Eto.Drawing.Color"/>.
  /// </summary>
  public global::Eto.Drawing.Color ToEto()
  {
    if (Space == Space.Icon)
    {
      // Icon colours map straight to their interface colour, ignoring the stored channels and
      // alpha.
      return ColourExtensionMethods.ToEto((SpecialColour)(int)_3);
    }
    var rgb = WithSpace(Space.Rgb);
    //Eto colour doesn't require clipped channel inputs, but we do to be safe.
    float r = (float)rgb[0].Clip(0.0, 1.0);
    float g = (float)rgb[1].Clip(0.0, 1.0);
    float b = (float)rgb[2].Clip(0.0, 1.0);
    float alpha = Alpha.Clip(0.0f, 1.0f);
    return new(r, g, b, alpha);
  }

  public override string ToString()
  {
    var cc = new double[4] { _0, _1, _2, _3 };
    string addAlpha = string.Empty;
    if (Alpha < 1.0f)
    {
      // Alpha is appended as a rounded percentage only when it is below 1; for example, 0.5 prints
      // as " 50%".
      addAlpha = $" {Alpha * 100.0f:0}%";
    }
    switch (Space)
    {
      case Space.Rgb:
        return $"RGB({cc[0]:0.000} {cc[1]:0.000} {cc[2]:0.000}{addAlpha})";
      case Space.RgbLinear:
        return $"linRGB({cc[0]:0.000} {cc[1]:0.000} {cc[2]:0.000}{addAlpha})";
      case Space.Hsl:
        return $"HSL({cc[0]:0}° {cc[1]:0.000} {cc[2]:0.000}{addAlpha})";
      case Space.Hsv:
        return $"HSV({cc[0]:0}° {cc[1]:0.000} {cc[2]:0.000}{addAlpha})";
      case Space.Hsp:
        return $"HSP({cc[0]:0}° {cc[1]:0.000} {cc[2]:0.000}{addAlpha})";
      case Space.Cmy:
        // CMY and CMYK channels are shown as percentages; for example, 0.25 prints as 25%.
        return $"CMY({100.0 * cc[0]:0}% {100.0 * cc[1]:0}% {100.0 * cc[2]:0}%{addAlpha})";
      case Space.Cmyk:
        return $"CMYK({100.0 * cc[0]:0}% {100.0 * cc[1]:0}% {100.0 * cc[2]:0}% {100.0 * cc[3]:0}%{addAlpha})";
      case Space.Lab:
        return $"Lab({cc[0]:0}% {cc[1]:0.0} {cc[2]:0.0}{addAlpha})";
      case Space.Oklab:
        return $"Oklab({cc[0]:0.000} {cc[1]:0.000} {cc[2]:0.000}{addAlpha})";
      case Space.Xyz:
        return $"XYZ({cc[0]:0.0} {cc[1]:0.0} {cc[2]:0.0}{addAlpha})";
      case Space.Yxy:
        return $"Yxy({cc[0]:0}% {cc[1]:0.0} {cc[2]:0.0}{addAlpha})";
      case Space.Icon:
        // Icon colours print only their interface name, with no channels or alpha.
        return ((SpecialColour)(int)_3).UiName();
    }
    throw new ArgumentOutOfRangeException();
  }

  /// <summary>
  /// Provides a string value with a semantically meaningful name, using colours from <see cref="NamedPalette.StandardCorePalette"/>,
  /// <see cref="NamedPalette.OpenColorPalette"/> and <see cref="NamedPalette.X11Palette"/> (standard RGB only).<br/>
  /// If no RGB colour match is found, behaves exactly like <see cref="ToString"/>.
  /// </summary>
  public string ToNamedString()
  {
    return ToNamedString(NamedPalette.StandardCorePalette, NamedPalette.OpenColorPalette, NamedPalette.X11Palette);
  }

  /// <summary>
  /// Provides a string value with a semantically meaningful name, using the provided colours in the provided order (standard RGB only).<br/>
  /// If no RGB colour match is found, behaves exactly like <see cref="ToString"/>.<br/>
  /// If multiple palettes contain the same RGB colour, the one from the first palette is used.
  /// </summary>
  public string ToNamedString(params NamedPalette[] palettes)
  {
    // Only RGB-space colours are looked up; other spaces, and null or empty palette lists, fall
    // back to ToString.
    if (Space == Space.Rgb && !palettes.IsNullOrEmpty())
    {
      var core = ToEto();
      foreach (var palette in palettes)
      {
        if (palette is null) { continue; }
        var namedColour = palette.Find(core);
        if (namedColour != null)
        {
          //Ensure the RGB-values are exactly equal
          if (namedColour.Colour.Equals(core))
          {
            return namedColour.Name;
          }
        }
      }
    }

    return ToString();
  }
}
