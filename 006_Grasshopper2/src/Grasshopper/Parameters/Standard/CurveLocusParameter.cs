/*
 * Declares a document parameter for positions along a curve and gives it a fixed storage
 * identifier. Its constructors forward to the generic base and add no state, so reading, storing
 * and data handling all come from the base; only the icon is specific to this class.
 */
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.UI.Icon;
using Grasshopper.Types.Shapes;
using Grasshopper.UI;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Specific instance of a Grasshopper Goo Parameter to handle
    /// data of type CurveLocus.
    /// </summary>
    [IoId("00000000-5C29-4347-87F0-ECB30380B61C")]
    public class CurveLocusParameter : Parameter<CurveLocus>
    {
        /// <summary>
        /// Default constructor: places the parameter under Params/Geometric at Obscure rank, with a
        /// description of the locus forms it accepts.
        /// </summary>
        public CurveLocusParameter()
            : base(new Nomen("Curve Locus", "Curve Locus. A position along a curve which can be expressed in a variety of different ways, including domain-parameter, arc-length and closest-point.", "Params", "Geometric", 3, Rank.Obscure))
        { }

        /// <summary>
        /// Access defaults to tree access when the caller omits it.
        /// </summary>
        public CurveLocusParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        { }

        public CurveLocusParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        { }

        /// <summary>
        /// Loading constructor; the base restores everything, since no extra fields exist here.
        /// </summary>
        public CurveLocusParameter(IReader reader)
            : base(reader)
        {
        }

        protected override IIcon IconInternal
        {
            // The icon is fetched from the shared standard icon set on every access.
            get { return StandardIcons.Parameters.CurveLocus(); }
        }
    }
}
