/*
 * Handles the meta name type through thin delegation: equality uses ==, ordering uses CompareTo,
 * parsing uses MetaName.TryParse, and storage goes through the storable writer and reader. Every
 * instance passes Test, and Copy returns the same reference.
 */
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Doc;
using Grasshopper2.Parsing;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Types.Assistants
{
  public sealed class MetaNameTypeAssistant : TypeAssistant<MetaName>
  {
    public override IIcon Icon { get; } = StandardIcons.Parameters.MetaName;
    public MetaNameTypeAssistant()
      : base("meta name")
    {
    }

    public override bool Test(MetaName instance, out string? invalidReason)
    {
      invalidReason = null;
      return true;
    }

    public override bool Same(MetaName a, MetaName b)
    {
      return a == b;
    }

    public override int Sort(MetaName? a, MetaName? b)
    {
      return a!.CompareTo(b);
    }

    public override Prose.Text Text(MetaName instance)
    {
      return $"metaname:{instance}";
    }

    public override MetaName Copy(MetaName instance)
    {
      return instance;
    }

    /// <summary>
    /// Length reports the name's Count.
    /// </summary>
    public override bool Length(MetaName instance, out double length)
    {
      length = instance.Count;
      return true;
    }

    public override string DescribePrimary(Pear<MetaName> pear)
    {
      return pear.Item.ToString();
    }

    public override string? DescribeSecondary(Pear<MetaName> pear)
    {
      return base.DescribeSecondary(pear);
    }

    /// <summary>
    /// A null instance prints as the word "null".
    /// </summary>
    public override string Format(MetaName instance)
    {
      if (instance is null)
      {
        return "null";
      }

      return instance.ToString();
    }

    /// <summary>
    /// Only the text is parsed; the constructor and any existing value are not consulted.
    /// </summary>
    public override Result<MetaName> Parse(string? constructor, string text, Pear<MetaName>? existing)
    {
      return MetaName.TryParse(text);
    }

    public override bool Write(IWriter writer, Name location, MetaName instance)
    {
      writer.Storable(location, instance);
      return true;
    }

    public override bool Read(IReader reader, Name location, out MetaName instance)
    {
      instance = reader.Storable<MetaName>(location);
      return true;
    }
  }
}
