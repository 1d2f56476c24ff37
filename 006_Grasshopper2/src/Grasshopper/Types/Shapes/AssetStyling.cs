using System;
using Newtonsoft.Json;
using Grasshopper.Data;
using Grasshopper.Types.Assistant;
using Grasshopper.Types.Colour;
using Eto.Drawing;
using Eto.Forms;
using Grasshopper.Extensions;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Types.Shapes
{
  /// <summary>
  /// AssetStyling represents a combination of <see cref="AssetColouring"/>,
  /// <see cref="AssetShading"/> and an optional range of colours.
  /// It represents the styling applied to a value when it is converted into a model.
  /// </summary>
  [IoId("00000000-b5cd-4f13-976c-e0236933f184")]
  public readonly struct AssetStyling : IStorable
  {
    /// <summary>
    /// Get the default <see cref="AssetStyling"/> to apply when unstyled/unspecified.
    /// </summary>
    public static AssetStyling Default
    {
      get { return new AssetStyling(AssetShading.Full, AssetColouring.Colour); }
    }

    /// <summary>
    /// Implicit conversion from <see cref="AssetColouring"/>.
    /// </summary>
    public static implicit operator AssetStyling(AssetColouring colour)
    {
      return new AssetStyling(AssetShading.Full, colour);
    }

    /// <summary>
    /// Implicit conversion from <see cref="AssetShading"/>.
    /// </summary>
    public static implicit operator AssetStyling(AssetShading shading)
    {
      return new AssetStyling(shading, AssetColouring.Colour);
    }

    /// <summary>
    /// Create a new <see cref="AssetStyling"/> instance from a shading style, and a colour style.
    /// </summary>
    public AssetStyling(AssetShading shading, AssetColouring colour)
    {
      if (colour == AssetColouring.Custom)
      {
        throw new ArgumentException("AssetColouring.Custom is now allowed in this constructor.");
      }

      Colour = colour;
      Shading = shading;
      Gradient = null;
    }

    /// <summary>
    /// Create a new <see cref="AssetStyling"/> instance from a shading style, and gradient of colours.
    /// </summary>
    public AssetStyling(AssetShading shading, Colour.Gradient gradient)
    {
      Colour = AssetColouring.Custom;
      Shading = shading;
      Gradient = gradient ?? throw new ArgumentNullException(nameof(gradient));
    }

    /// <summary>
    /// Build this AssetStyling instance from a deserialisation reader.
    /// This constructor is required by the <see cref="IStorable"/> interface.
    /// </summary>
    /// <param name="reader"></param>
    public AssetStyling(IReader reader)
    {
      Colour = (AssetColouring)reader.Integer32("Colour");
      Shading = (AssetShading)reader.Integer32("Shading");
      Gradient = reader.Storable<Colour.Gradient>("Gradient");
    }

    /// <summary>
    /// Store this AssetStyling instance in a serialisation writer.
    /// </summary>
    /// <param name="writer"></param>
    public void Store(IWriter writer)
    {
      writer.Integer32("Colour", (int)Colour);
      writer.Integer32("Shading", (int)Shading);

      if (Gradient != null)
      {
        writer.Storable("Gradient", Gradient);
      }
    }

    /// <summary>
    ///   Try to parse an asset style from a string.
    /// </summary>
    public static bool TryParse(string notation, out AssetStyling style)
    {
      return TryParse(notation, out style, out _);
    }

    /// <summary>
    ///   Try to parse an asset style from a string.
    /// </summary>
    public static bool TryParse(string notation, out AssetStyling style, out ParseFailure failure)
    {
      // Start from default so every early false return leaves style holding an all-default value
      // rather than a partial parse.
      style = default;

      // Each field starts at None (or null) so Update can reject a second shading, colour or
      // gradient atom as a duplicate.
      ParseFragment parsed;
      parsed.colour = AssetColouring.None;
      parsed.shading = AssetShading.None;
      parsed.gradient = null;

      // A trailing index equal to the length is appended so the text after the last comma (or the
      // whole string when there is no comma) forms the final atom. For "flat, red" the atoms span
      // [0,4) and [5,9).
      var commas = notation.FindAll(',');
      commas = commas.Append(notation.Length);

      var start = 0;

      for (var i = 0; i < commas.Length; i++)
      {
        var end = commas[i];
        // Atoms are trimmed and lower-cased, so "  Flat " and "FLAT" both match "flat"; an empty
        // atom such as the one from ",," falls to the default branch.
        var atom = notation.Substring(start, end - start).Trim().ToLowerInvariant();

        switch (atom)
        {
          case "flat":
            if ((failure = Update(AssetShading.Flat, (start, end), ref parsed)) != null)
            {
              return false;
            }

            break;

          case "full":
            if ((failure = Update(AssetShading.Full, (start, end), ref parsed)) != null)
            {
              return false;
            }

            break;

          case "smooth":
          case "diffuse":
          case "lambert":
          case "lambertian":
            if ((failure = Update(AssetShading.Lambert, (start, end), ref parsed)) != null)
            {
              return false;
            }

            break;

          case "microfacet":
          case "oren-nayar":
          case "rough":
          case "orennayar":
            if ((failure = Update(AssetShading.OrenNayar, (start, end), ref parsed)) != null)
            {
              return false;
            }

            break;

          case "gooch":
            if ((failure = Update(AssetShading.Gooch, (start, end), ref parsed)) != null)
            {
              return false;
            }
            break;
            
          case "colour":
          case "color":
            if ((failure = Update(AssetColouring.Colour, (start, end), ref parsed)) != null)
            {
              return false;
            }

            break;

          case "dark":
          case "black":
            if ((failure = Update(AssetColouring.Dark, (start, end), ref parsed)) != null)
            {
              return false;
            }

            break;

          case "light":
          case "white":
            if ((failure = Update(AssetColouring.Light, (start, end), ref parsed)) != null)
            {
              return false;
            }

            break;

          case "drab":
          case "dim":
            if ((failure = Update(AssetColouring.Drab, (start, end), ref parsed)) != null)
            {
              return false;
            }

            break;

          case "grey":
          case "gray":
          case "greyscale":
          case "grayscale":
            if ((failure = Update(AssetColouring.Grey, (start, end), ref parsed)) != null)
            {
              return false;
            }

            break;

          default:
            // A named or literal colour is tried before a gradient, so text both parsers accept
            // always becomes a solid single-colour gradient.
            if (ColourConversions.TryParseColour(atom, out var colour) != default)
            {
              if ((failure = Update(Gradient.FromSolidColour((Colour.Colour)colour), (start, end), ref parsed)) != null)
              {
                return false;
              }
            }
            else if (Gradient.TryParse(atom, out var gradient))
            {
              if ((failure = Update(gradient, (start, end), ref parsed)) != null)
              {
                return false;
              }
            }
            else
            {
              // The failure range covers only the offending atom, not the whole string, so the
              // caller can mark the exact span.
              failure = new ParseFailure("Unrecognised styling instruction.", start, end);
              return false;
            }

            break;
        }

        // Skip past the comma; on the final pass end equals the length and start is not used
        // again.
        start = end + 1;
      }

      // Missing parts fall back to the same pair as Default, so an input with no shading or colour
      // atoms still yields Full plus Colour.
      if (parsed.colour == AssetColouring.None)
      {
        parsed.colour = AssetColouring.Colour;
      }

      if (parsed.shading == AssetShading.None)
      {
        parsed.shading = AssetShading.Full;
      }

      // A gradient forces the gradient constructor, because the other constructor throws on
      // AssetColouring.Custom.
      if (parsed.gradient != null)
      {
        style = new AssetStyling(parsed.shading, parsed.gradient);
      }
      else
      {
        style = new AssetStyling(parsed.shading, parsed.colour);
      }

      failure = null;
      return true;
    }

    /// <inheritdoc />
    public override string ToString()
    {
      // Produces "shading, colour", which TryParse reads back, so stored text can be
      // round-tripped.
      return Format(Shading) + ", " + Format(Colour, Gradient);
    }

    static string Format(AssetColouring style, Gradient gradient)
    {
      switch (style)
      {
        case AssetColouring.Colour:
          return "colour";
        case AssetColouring.Light:
          return "light";
        case AssetColouring.Drab:
          return "drab";
        case AssetColouring.Dark:
          return "dark";
        case AssetColouring.Grey:
          return "grey";
        case AssetColouring.Custom:
          // A Custom value without a gradient prints as "colour", so reparsing it yields plain
          // Colour instead of Custom.
          if (gradient == null) return "colour";
          else if (gradient.IsConstant(out var colour))
          {
            // A constant gradient is written as its single colour name so it parses back through
            // the colour branch and not the gradient branch.
            return colour.ToNamedString();
          }
          else return gradient.ToString();
        default:
          return "none";
      }
    }

    static string Format(AssetShading style)
    {
      switch (style)
      {
        case AssetShading.Full:
          return "full";
        case AssetShading.Flat:
          return "flat";
        case AssetShading.Lambert:
          return "lambert";
        case AssetShading.OrenNayar:
          return "oren-nayar";
        case AssetShading.Gooch:
          return "gooch";
        default:
          return "none";
      }
    }

    /// <summary>
    /// Gets the colouring part of the asset style.
    /// </summary>
    public AssetColouring Colour { get; }

    /// <summary>
    /// Gets the shading part of the asset style.
    /// </summary>
    public AssetShading Shading { get; }

    /// <summary>
    /// Gets the gradient part of the asset style, or null if no gradient is defined.
    /// </summary>
    public Gradient Gradient { get; }

    /// <summary>
    /// Apply lighting to the supplied mesh, assuming the sun points in a given
    /// direction.
    /// </summary>
    public void Shade(Mesh mesh, Vector3f sun)
    {
      // Flat leaves the mesh untouched, and any value outside these cases, None included, is also
      // left unshaded.
      switch (Shading)
      {
        case AssetShading.Flat:
          break;

        case AssetShading.Full:
          mesh.Shade360(sun, 0.3f, 0.3f);
          break;

        case AssetShading.Lambert:
          mesh.ShadeLambertian(sun, 0.5f, -0.5f);
          break;

        case AssetShading.OrenNayar:
          mesh.Shade360(sun, 0.3f, 0.3f);
          break;

        case AssetShading.Gooch:
          mesh.ShadeGooch(sun);
          break;
      }
    }

    /// <summary>
    /// Helper structure when parsing. Allows us to check for duplicates.
    /// </summary>
    struct ParseFragment
    {
      public AssetShading shading;
      public AssetColouring colour;
      public Gradient gradient;
    }

    static ParseFailure Update(AssetShading s, (int, int) range, ref ParseFragment a)
    {
      // Shading is only ever assigned once; a second shading atom fails with the range of the
      // repeat.
      if (a.shading != AssetShading.None) return new ParseFailure("Only a single shading style may be specified.", range.Item1, range.Item2);
      a.shading = s;
      return null;
    }

    static ParseFailure Update(AssetColouring c, (int, int) range, ref ParseFragment a)
    {
      if (a.colour != AssetColouring.None) return new ParseFailure("Only a single colour style may be specified.", range.Item1, range.Item2);
      a.colour = c;
      return null;
    }

    static ParseFailure Update(Gradient g, (int, int) range, ref ParseFragment a)
    {
      if (a.gradient != null) return new ParseFailure("Only a single colour override may be specified.", range.Item1, range.Item2);
      // A gradient and a named colouring cannot both be given; after a gradient, colour is Custom,
      // so a later named colour also fails here.
      if (a.colour != AssetColouring.None) return new ParseFailure("Only a single colour style may be specified.", range.Item1, range.Item2);
      a.colour = AssetColouring.Custom;
      a.gradient = g;
      return null;
    }
  }

  /// <summary>
  /// Parser for asset style.
  /// </summary>
  sealed class AssetStylingAssistant : TypeAssistant<AssetStyling>
  {
    public AssetStylingAssistant() : base("Scene Styling")
    { }

    /// <summary>
    /// AssetStyling is a readonly struct and its Gradient is only referenced, so both values share
    /// the same gradient instance.
    /// </summary>
    public override AssetStyling Copy(AssetStyling instance)
    {
      // AssetStyling is an immutable structure, there is nothing to copy.
      return instance;
    }

    public override Prose.Text Text(AssetStyling instance)
    {
      return (Prose.Text)Format(instance);
    }

    public override string DescribePrimary(Pear<AssetStyling> pear)
    {
      return Format(pear.Item);
    }

    public override string Format(AssetStyling instance)
    {
      return instance.ToString();
    }

    public override bool Parse(string text, out AssetStyling instance, out ParseFailure failure)
    {
      return AssetStyling.TryParse(text, out instance, out failure);
    }
  }
}
