/*
 * Describes how geometric assets are shaded and coloured, as an immutable pairing of a shading
 * mode with either a named colouring mode or a custom gradient. Values come from the constructors,
 * the implicit conversions, the reader constructor or TryParse, which reads comma-separated
 * keywords. ToString writes the same kind of comma-separated text, and Store and the reader
 * constructor persist the three properties by name. Shade applies the chosen shading to a mesh
 * directly. The public non-reader constructors keep Custom colouring paired with a non-null
 * gradient.
 */
using ColourValue = Grasshopper2.Types.Colour.Colour;
using GradientValue = Grasshopper2.Types.Colour.Gradient;
using StylingResult = Grasshopper2.Parsing.Result<Grasshopper2.Types.Shapes.AssetStyling>;
using Interpret = Grasshopper2.Parsing.Interpret;
using GrasshopperIO;
using Grasshopper2.Extensions;
using Grasshopper2.Parsing;
using System.Diagnostics.Contracts;
namespace Grasshopper2.Types.Shapes;

/// <summary>
/// Indicates how geometrical assets should be coloured.
/// </summary>
[IoId("00000000-b5cd-4f13-976c-e0236933f184")]
public readonly struct AssetStyling : IStorable
{
  /// <summary>
  /// The default asset styling.
  /// </summary>
  public static AssetStyling Default => new(AssetShading.Full, AssetColouring.Colour);

  // ReSharper disable once InconsistentNaming
  private ref struct it
  {
    public AssetShading shading;
    public string text;
    public AssetColouring colour;
    public GradientValue? gradient;
  }

  /// <summary>
  /// Creates a new AssetStyling instance from an AssetColouring instance.
  /// </summary>
  public static implicit operator AssetStyling(AssetColouring colour)
  {
    return new AssetStyling(AssetShading.Full, colour);
  }

  /// <summary>
  /// Creates a new AssetStyling instance from an AssetShading instance.
  /// </summary>
  public static implicit operator AssetStyling(AssetShading shading)
  {
    return new AssetStyling(shading, AssetColouring.Colour);
  }

  /// <summary>
  /// Initialises a new instance of AssetStyling.
  /// </summary>
  [Pure]
  public AssetStyling(AssetShading shading, AssetColouring colour)
  {
    // Custom is rejected here because it needs a gradient, which only the gradient constructor
    // supplies. On this path Gradient stays null.
    if (colour is AssetColouring.Custom)
      throw new ArgumentException($"{nameof(AssetColouring)}.{nameof(AssetColouring.Custom)} is not allowed in this constructor.");
    Colour = colour;
    Shading = shading;
    Gradient = null;
  }

  /// <summary>
  /// Initialises a new instance of AssetStyling.
  /// </summary>
  public AssetStyling(AssetShading shading, GradientValue gradient)
  {
    this.Colour = AssetColouring.Custom;
    Shading = shading;
    // A null gradient throws, so a Custom styling made by this constructor always carries a
    // gradient.
    Gradient = gradient ?? throw new ArgumentNullException(nameof(gradient));
  }

  /// <summary>
  /// Initialises a new instance of AssetStyling.
  /// </summary>
  [Pure]
  public AssetStyling(IReader reader)
  {
    // The enums are rebuilt from the integers that Store writes under the same keys.
    this.Colour = (AssetColouring)reader.Integer32("Colour");
    this.Shading = (AssetShading)reader.Integer32("Shading");
    this.Gradient = reader.Storable<GradientValue>("Gradient");
  }
  
  /// <inheritdoc />
  public void Store(IWriter writer)
  {
    writer.Integer32("Colour", (int)Colour);
    writer.Integer32("Shading", (int)Shading);
    // Gradient is written only when present, so non-custom stylings store just the two integers.
    if (Gradient is not null)
      writer.Storable("Gradient", Gradient);
  }

  /// <summary>
  /// Attempts to parse an AssetStyling instance.
  /// </summary>
  [Pure]
  public static StylingResult TryParse(string text)
  {
    // None marks a part not yet given. The local helpers test for it to reject a second keyword of
    // the same kind.
    var x = new it {
      text     = text,
      colour   = AssetColouring.None,
      shading  = AssetShading.None,
      gradient = null
    };
    // Comma positions plus the text length serve as segment end indices. For example, "flat, grey"
    // gives ends 4 and 10, which yields the segments "flat" and " grey".
    var inx = x.text.FindAll(',');
    inx     = inx.Append(text.Length);
    StylingResult? error;
    var first = 0;
    for (var next = 0; next < inx.Length; next++)
    {
      var last    = inx[next];
      var segment = x.text.Substring(first, last - first).Trim().ToLowerInvariant();
      // Each keyword sets shading or colour through a helper. On a duplicate, the helper returns a
      // failure spanning the offending segment, and that failure is returned at once.
      switch (segment)
      {
        case "flat":
          if ((error = Shading(AssetShading.Flat, (first, last), ref x)) is not null)
            return error;
          break;
        case "full":
          if ((error = Shading(AssetShading.Full, (first, last), ref x)) is not null)
            return error;
          break;
        case "smooth":
        case "diffuse":
        case "lambert":
        case "lambertian":
          if ((error = Shading(AssetShading.Lambert, (first, last), ref x)) is not null)
            return error;
          break;
        case "microfacet":
        case "oren-nayar":
        case "rough":
        case "orennayar":
          if ((error = Shading(AssetShading.OrenNayar, (first, last), ref x)) is not null)
            return error;
          break;
        case "gooch":
          if ((error = Shading(AssetShading.Gooch, (first, last), ref x)) is not null)
            return error;
          break;
        case "colour":
        case "color":
          if ((error = Colour(AssetColouring.Colour, (first, last), ref x)) is not null)
            return error;
          break;
        case "dark":
        case "black":
          if ((error = Colour(AssetColouring.Dark, (first, last), ref x)) is not null)
            return error;
          break;
        case "light":
        case "white":
          if ((error = Colour(AssetColouring.Light, (first, last), ref x)) is not null)
            return error;
          break;
        case "drab":
        case "dim":
          if ((error = Colour(AssetColouring.Drab, (first, last), ref x)) is not null)
            return error;
          break;
        case "grey":
        case "gray":
        case "greyscale":
        case "grayscale":
          if ((error = Colour(AssetColouring.Grey, (first, last), ref x)) is not null)
            return error;
          break;
        default:
          {
            GradientValue gradient;
            // A segment that is not a keyword is tried first as a single colour, which becomes a
            // constant gradient, and then as a full gradient. If both attempts fail, the whole
            // parse fails at this segment.
            var  paint = Interpret.Colour(Fragments.Create(segment, Fragmentation.Default), false);
            if (paint.Success)
              gradient = GradientValue.FromSolidColour(paint.Value);
            else
            {
              var parsed = GradientValue.TryParse(segment);
              if (!parsed.Success)
                return StylingResult.Fail("Unrecognised styling instruction.", x.text, first, last);
              gradient = parsed.Value;
            }
            if ((error = Gradient(gradient, (first, last), ref x)) is not null)
              return error;
            break;
          }
      }
      first = last + 1;
    }
    // Parts that were not given fall back to the same values as Default. For example, "gooch"
    // alone gives Gooch shading with Colour colouring.
    if (x.colour == AssetColouring.None)
      x.colour = AssetColouring.Colour;
    if (x.shading == AssetShading.None)
      x.shading = AssetShading.Full;
    // A gradient implies Custom colouring, so the gradient constructor must be used here, because
    // the other constructor throws on Custom.
    if (x.gradient is not null)
      return StylingResult.Succeed(new AssetStyling(x.shading, x.gradient), x.text, 0, int.MaxValue);
    return StylingResult.Succeed(new AssetStyling(x.shading, x.colour), x.text, 0, int.MaxValue);
    static StylingResult? Shading(AssetShading s, (int start, int end) range, ref it x)
    {
      if (x.shading != AssetShading.None)
        return StylingResult.Fail("Only a single shading style may be specified.", x.text, range.start, range.end);
      x.shading = s;
      return null;
    }
    static StylingResult? Colour(AssetColouring c, (int start, int end) range, ref it x)
    {
      if (x.colour != AssetColouring.None)
        return StylingResult.Fail("Only a single colour style may be specified.", x.text, range.start, range.end);
      x.colour = c;
      return null;
    }
    static StylingResult? Gradient(GradientValue g, (int start, int end) range, ref it x)
    {
      if (x.gradient is not null)
        return StylingResult.Fail("Only a single colour override may be specified.", x.text, range.start, range.end);
      // A gradient also counts as a colour style. So "grey, red" and "red, grey" both fail,
      // because whichever comes second finds the colour already set.
      if (x.colour != AssetColouring.None)
        return StylingResult.Fail("Only a single colour style may be specified.", x.text, range.start, range.end);
      x.colour = AssetColouring.Custom;
      x.gradient = g;
      return null;
    }
  }

  /// <inheritdoc />
  public override string ToString() =>
    Format(Shading) + ", " + Format(Colour, Gradient);

  /// <summary>
  /// Light, drab, dark, grey and colour print as keywords that TryParse accepts. Any value not
  /// listed prints "none".
  /// </summary>
  static string Format(AssetColouring style, GradientValue? gradient)
  {
    switch (style)
    {
      default: return "none";
      case AssetColouring.Colour: return "colour";
      case AssetColouring.Light: return "light";
      case AssetColouring.Drab: return "drab";
      case AssetColouring.Dark: return "dark";
      case AssetColouring.Grey: return "grey";
      case AssetColouring.Custom:
      {
        if (gradient is null)
          return "colour";
        // A Custom styling prints its constant gradient as a named colour and any other gradient
        // as the gradient's own text. A Custom styling without a gradient prints "colour".
        return gradient.IsConstant(out ColourValue colour)
          ? colour.ToNamedString()
          : gradient.ToString();
      }
    }
  }

  /// <summary>
  /// Each named shading prints as a keyword that TryParse accepts, including "oren-nayar". The
  /// default branch prints "none".
  /// </summary>
  static string Format(AssetShading style)
  {
    switch (style)
    {
      default: return "none";
      case AssetShading.Full: return "full";
      case AssetShading.Flat: return "flat";
      case AssetShading.Lambert: return "lambert";
      case AssetShading.OrenNayar: return "oren-nayar";
      case AssetShading.Gooch: return "gooch";
    }
  }

  /// <summary>
  /// The colouring of the asset.
  /// </summary>
  public AssetColouring Colour { get; }

  /// <summary>
  /// The shading of the asset.
  /// </summary>
  public AssetShading Shading { get; }
  
  /// <summary>
  /// The gradient of the asset.
  /// </summary>
  public GradientValue? Gradient { get; }

  /// <summary>
  /// Apply shading to a mesh manually.
  /// </summary>
  public void Shade(Mesh mesh, Vector3f sun)
  {
    // Flat and unlisted values leave the mesh untouched. The other modes pass the sun vector to a
    // mesh shading routine.
    switch (Shading)
    {
      default: break;
      case AssetShading.Flat: break;
      case AssetShading.Full: mesh.Shade360(sun, 0.3f, 0.3f); break;
      case AssetShading.Lambert: mesh.ShadeLambertian(sun, 0.5f, -0.5f); break;
      case AssetShading.OrenNayar: mesh.Shade360(sun, 0.3f, 0.3f); break;
      case AssetShading.Gooch: mesh.ShadeGooch(sun); break;
    }
  }
}
