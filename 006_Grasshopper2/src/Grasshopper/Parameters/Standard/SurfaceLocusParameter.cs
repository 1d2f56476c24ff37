/*
 * A tree parameter for SurfaceLocus values that adds only its constructors and icon to the base
 * Parameter behaviour.
 */
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Interop;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.Types.Conversion;
using Grasshopper.Types.Shapes;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Prose;
using Rhino;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-3a20-4591-9e77-090cd6c13c85")]
  public class SurfaceLocusParameter : Parameter<SurfaceLocus>
  {
    /// <summary>
    ///   Initialises an empty param instance.
    /// </summary>
    public SurfaceLocusParameter()
      : base
      (
        new Nomen
        (
          "Surface Locus", "Surface Locus. A position on a surface which can be expressed either as a parameter pair, or a closest-point.",
          "Params", "Geometric",
          4,
          Rank.Obscure
        ),
        Access.Tree
      )
    {
    }
    /// <summary>
    ///   Initialises an empty param instance.
    /// </summary>
    public SurfaceLocusParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>Initialises a new instance of the <see cref="SurfaceLocusParameter" /> class.</summary>
    public SurfaceLocusParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Constructor used when reading from an IReader; it adds no state beyond what the base
    /// constructor reads.
    /// </summary>
    public SurfaceLocusParameter(IReader reader)
      : base(reader)
    {
    }

    /// <summary>
    /// Icon shown for this parameter in the interface.
    /// </summary>
    protected override IIcon IconInternal => StandardIcons.Parameters.SurfaceLocus();
  }
}
