/*
 * Parameter for Site values, the (path, index) pairs that address single items in data trees,
 * listed under Params > Data at Obscure rank. It adds only naming, an icon and the usual
 * constructors to the plain Parameter base.
 */
using Grasshopper.Data;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-d648-4547-9675-aab7fd693427")]
  public class SiteParameter : Parameter<Site>
  {
    public SiteParameter()
      : base(new Nomen("Site", "Tree site. A (path, index) pair identifying individual items in data trees.", "Params", "Data", 5, Rank.Obscure))
    {
    }

    public SiteParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    public SiteParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    protected override IIcon IconInternal => StandardIcons.Parameters.Site();

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public SiteParameter(IReader reader)
      : base(reader) { }
  }
}
