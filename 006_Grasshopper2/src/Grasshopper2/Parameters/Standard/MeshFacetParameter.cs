/*
 * Defines a parameter for MeshFace values, shown under Params, Geometric with obscure rank.
 * Constructors either use a fixed default name and description, or pass caller naming, access or a
 * deserializing reader to the base Parameter. The icon comes from the standard set.
 */
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard;

using UI;
using UI.Icon;

[IoId("00000000-ea41-416c-9c23-d37a409a41b7")]
[Author("MiriamK")]
public class MeshFacetParameter : Parameter<MeshFace>
{
  public MeshFacetParameter()
    : base(new Nomen("Mesh Facet",
      info: "Mesh Facet. A triangular or quadrangular facet connecting three or four mesh vertices.",
      chapter: "Params", section: "Geometric", slot: 5, rank: Rank.Obscure))
  { }

  public MeshFacetParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

  public MeshFacetParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) { }

  public MeshFacetParameter(IReader reader) : base(reader) { }

  protected override IIcon IconInternal => StandardIcons.Parameters.MeshFacet;
}
