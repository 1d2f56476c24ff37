/*
 * Parameter for NPoint values, points with a variable number of coordinates, listed under Params >
 * Geometric at Obscure rank. It derives from the plain Parameter base rather than the bake-aware
 * one and reports itself preview capable, but defines no preview or picking of its own.
 */
using Grasshopper.Types.Coordinates;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-8320-4FEE-AA08-8542A320AF98")]
  public class PointNParameter : Parameter<NPoint>
  {
    public PointNParameter()
      : base(new Nomen("Point N-d", "N-dimensional point. A point with a variable number of Cartesian coordinates.", "Params", "Geometric", 0, Rank.Obscure))
    {
    }

    public PointNParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    public PointNParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public PointNParameter(IReader reader)
      : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.NPoint();

    public override bool PreviewCapable => true;
  }
}
