/*
 * Declares a tree-access parameter whose items are Site values, each a path plus an index that
 * addresses one item in a data tree, with its own icon and serialisation id. It adds no picking or
 * preview, so all other behaviour comes from the generic Parameter base.
 */
using GrasshopperIO;
using Grasshopper2.Data;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-d648-4547-9675-aab7fd693427")]
  [Author("PatK")]
  public class SiteParameter : Parameter<Site>
  {
    #region Construction

    public SiteParameter() : base( new Nomen( "Site", "Tree site. A path & index pair, identifying individual items in data trees. The path element identifies the twig in the tree, and the index identifies the item within that twig.", "Params", "Data", 5, Rank.Obscure ), Access.Tree ) { }
    public SiteParameter( Nomen nomen, Access access = Access.Tree ) : base( nomen, access ) { }
    public SiteParameter( string name, string userName, string info, Access access = Access.Tree ) : base( name, userName, info, access ) { }
    public SiteParameter( IReader reader ) : base( reader ) { }

    #endregion

    #region Icon

    protected override IIcon IconInternal
    {
      get { return StandardIcons.Parameters.Site; }
    }

    #endregion
  }
}
