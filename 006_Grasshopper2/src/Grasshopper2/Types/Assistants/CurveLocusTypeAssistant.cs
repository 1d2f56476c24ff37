/*
 * Supports CurveLocus values, a struct that knows how to compare, print, parse and store itself,
 * so most members delegate to it. Only Length inspects the locus, and it answers only for loci of
 * the length kind.
 */
using Grasshopper2.Data;
using Grasshopper2.Parsing;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Assistants
{
  /// <summary>
  /// Assistant for the <see cref="CurveLocus"/> struct.
  /// </summary>
  public sealed class CurveLocusTypeAssistant : TypeAssistant<CurveLocus>
  {
    /// <inheritdoc/>
    public override IIcon Icon { get; } = StandardIcons.Parameters.CurveLocus;

    /// <inheritdoc/>
    public CurveLocusTypeAssistant()
      : base("curve locus")
    {
    }

    /// <inheritdoc/>>
    public override bool Same(CurveLocus a, CurveLocus b)
    {
      return a.Equals(b);
    }

    /// <inheritdoc/>>
    public override int Sort(CurveLocus a, CurveLocus b)
    {
      return a.CompareTo(b);
    }

    /// <inheritdoc/>>
    public override Prose.Text Text(CurveLocus instance)
    {
      return Prose.Text.Create(instance.ToString());
    }

    /// <inheritdoc/>>
    public override CurveLocus Copy(CurveLocus instance)
    {
      return instance; // Because it's a struct.
    }

    /// <inheritdoc/>>
    public override bool Write(IWriter writer, Name location, CurveLocus instance)
    {
      writer.Storable(location, instance);
      return true;
    }

    /// <inheritdoc/>>
    public override bool Read(IReader reader, Name location, out CurveLocus instance)
    {
      // Any failure while reading, whatever its cause, is turned into a default locus and a false
      // return instead of an exception.
      try
      {
        instance = reader.Storable<CurveLocus>(location);
        return true;
      }
      catch
      {
        instance = default;
        return false;
      }
    }

    /// <inheritdoc/>>
    public override string DescribePrimary(Pear<CurveLocus> pear)
    {
      return pear.Item.ToString();
    }

    /// <inheritdoc/>>
    public override string Format(CurveLocus instance)
    {
      return instance.ToString();
    }

    /// <inheritdoc/>>
    public override Result<CurveLocus> Parse(string constructor, string text, Pear<CurveLocus> existing)
    {
      // The constructor name and the existing value are ignored; only the text is parsed.
      return CurveLocus.TryParse(text);
    }

    /// <inheritdoc/>
    public override bool Length(CurveLocus instance, out double length)
    {
      // Other locus kinds report no length, with zero and false, so callers must check the return
      // value.
      if (instance.Kind == CurveLocusKind.Length)
      {
        length = (double)instance.Value;
        return true;
      }

      length = 0;
      return false;
    }
  }
}
