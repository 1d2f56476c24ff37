/*
 * Parameter holding Rhino Plane values, listed under Params > Geometric at Obscure rank; it can be
 * baked and previewed, and its preview draws the planes held in the tree.
 */
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-E464-4017-848D-6AF9795F5CEB")]
  public class PlaneParameter : BakeAwareParameter<Plane>
  {
    public PlaneParameter()
      : base(new Nomen("Plane", "Infinite plane. An infinite, flat plane in three-dimensional space, defined by an origin point and axis vectors.", "Params", "Geometric", 0, Rank.Obscure))
    {
    }

    public PlaneParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    public PlaneParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public PlaneParameter(IReader reader)
      : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Plane();

    public override bool PreviewCapable => true;

    protected override void CreatePreviewFromTree(Data.Tree<Plane> tree, PreviewBag bag, CancellationToken token)
    {
      // Passes the tree's AllPears to the bag in one call; the cancellation token is not consulted
      // here.
      bag.AddPlanes(tree.AllPears);
    }
  }
}
