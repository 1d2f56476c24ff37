/*
 * Defines a parameter for MetaData values, shown under Params, Data with obscure rank.
 * Constructors either use a fixed default name and description, or pass caller-supplied naming,
 * access or a deserializing reader to the base Parameter. The icon comes from the standard set.
 */
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard;

using Data.Meta;
using UI;
using UI.Icon;

[IoId("00000000-3E36-400C-80E9-D340748593D1")]
[Author("MiriamK")]
public class MetaDataParameter : Parameter<MetaData>
{
  public MetaDataParameter()
    : base(new Nomen("Meta Data",
      info: "Meta data. A collection of one or more named values storing additional information linked to regular data.",
      chapter: "Params", section: "Data", slot: 3, rank: Rank.Obscure))
  { }

  public MetaDataParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

  public MetaDataParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) { }

  public MetaDataParameter(IReader reader) : base(reader) { }

  protected override IIcon IconInternal => StandardIcons.Parameters.MetaData;
}
