/*
 * Defines the parameter that holds N-dimensional points. It derives from plain Parameter, not the
 * bake-aware base, so this class gives only its identity, constructors, icon and a display flag.
 * It has no pickers, no drag handling and no display geometry of its own.
 */
using Rhino.Geometry;
using Grasshopper2.Display;
using Grasshopper2.Types.Coordinates;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-8320-4fee-aa08-8542a320af98")]
  [Author("ObleDor")]
  public class PointNParameter : Parameter<NPoint>
  {
    /// <summary>
    /// Default identity under Params/Geometric with obscure rank and tree access.
    /// </summary>
    public PointNParameter()
      : base(new Nomen("Point N", "N-dimensional point. A point defined by a variable number of independent coordinates.", "Params", "Geometric", 0, Rank.Obscure), Access.Tree) { }

    public PointNParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public PointNParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    /// <summary>
    /// Builds the parameter from an IReader; all reading is done by the base constructor.
    /// </summary>
    public PointNParameter(IReader reader) : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.NPoint;

    #region Display capabilities and geometry generation

    /// <summary>
    /// Declares the parameter display capable, but this class adds no display geometry itself.
    /// </summary>
    public override bool DisplayCapable => true;

    #endregion
  }

}
