/*
 * Declares the Grasshopper parameter that holds SurfaceLocus values: a point on a surface given as
 * (u,v) parameters or as a closest point. Its constructors pass naming, access or a reader on to
 * the generic Parameter base. Tree access is the default.
 */
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// The IoId identifies this parameter type when documents are stored and read back through
  /// GrasshopperIO.
  /// </summary>
  [IoId("00000000-3a20-4591-9e77-090cd6c13c85")]
  [Author("ObleDor")]
  public class SurfaceLocusParameter : Parameter<SurfaceLocus>
  {
    public SurfaceLocusParameter() : base(new UI.Nomen("Surface Locus", "Surface Locus. A position on a surface which can be expressed either as $(u,v)$ parameters, or as a closest point.", "Params", "Geometric", 4, UI.Rank.Obscure, null), Access.Tree) { }

    public SurfaceLocusParameter(UI.Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

    public SurfaceLocusParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access) { }

    /// <summary>
    /// Used when reading stored documents. All state is restored by the base class.
    /// </summary>
    public SurfaceLocusParameter(IReader reader) : base(reader) { }

    protected override IIcon IconInternal
      => StandardIcons.Parameters.SurfaceLocus;
  }
}
