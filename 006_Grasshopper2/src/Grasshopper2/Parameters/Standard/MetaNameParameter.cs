/*
 * Defines a parameter for MetaName values, shown under Params, Data with obscure rank.
 * Constructors either use a fixed default name and description, or pass caller naming, access or a
 * deserializing reader to the base Parameter. The icon comes from the standard set.
 */
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard;

using Data.Meta;
using UI;
using UI.Icon;

[IoId("00000000-2F1B-499F-A37D-391EB2F90375")]
[Author("MiriamK")]
public class MetaNameParameter : Parameter<MetaName>
{
  public MetaNameParameter()
    : base(new Nomen("Meta Name",
      info: "Meta name. A textual key identifying a specific meta value in a collection of meta data.",
      chapter: "Params", section: "Data", slot: 3, rank: Rank.Obscure))
  { }

  public MetaNameParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

  public MetaNameParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) { }

  public MetaNameParameter(IReader reader) : base(reader) { }

  protected override IIcon IconInternal => StandardIcons.Parameters.MetaName;
}
