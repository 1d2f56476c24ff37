using Grasshopper2.Types.Conversion;
using Grasshopper2.Data;
using s = Grasshopper2.Types.Shapes;
using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// The IoId identifies this parameter type when documents are read back, so changing it stops
  /// earlier files from loading it.
  /// </summary>
  [IoId("00000000-5c29-4347-87f0-ecb30380b61c")]
  [Author("JaneD")]
  public class CurveLocusParameter : Parameter<s.CurveLocus>
  {
    /// <summary>Initializes a new instance of the <see cref="CurveLocusParameter" /> classic.</summary>
    public CurveLocusParameter() :
     base(new Grasshopper2.UI.Nomen("Curve Locus", "Curve Locus. A position along a curve which can be expressed in a variety of different ways, including domain-parameter, arc-length and closest-point.", "Params", "Geometric", 3, Grasshopper2.UI.Rank.Obscure, null), Access.Tree) { }

    /// <summary>Initializes a new instance of the <see cref="CurveLocusParameter" /> classic.</summary>
    public CurveLocusParameter(Grasshopper2.UI.Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

    /// <summary>Initializes a new instance of the <see cref="CurveLocusParameter" /> classic.</summary>
    public CurveLocusParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access) { }
    /// <summary>Required Grasshopper deserialization constructor. Do not call.</summary>
    public CurveLocusParameter(IReader reader) : base(reader) { }
    
    /// <summary>
    /// The icon is fixed to the standard curve locus icon, so every instance shows the same picture
    /// whatever nomen it was given.
    /// </summary>
    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.StandardIcons.Parameters.CurveLocus;
  }
}
