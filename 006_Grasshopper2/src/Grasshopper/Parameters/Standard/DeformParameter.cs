/*
 * Declares a parameter for non-linear spatial deformations, stored under a fixed identifier. Every
 * constructor forwards to the generic base, which owns the data and persistence. This class
 * contributes only its default naming and its icon.
 */
using Grasshopper.Doc;
using Grasshopper.Types.Shapes;
using Grasshopper.UI.Icon;
using Grasshopper.UI;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Specific instance of a Grasshopper Goo Parameter to handle
    /// data of type Deform.
    /// </summary>
    [IoId("00000000-63B5-477A-BCBC-0F578FCA5A6A")]
    public class DeformParameter : Parameter<Deform>
    {
        /// <summary>
        /// Default constructor: places the parameter under Params/Geometric at Obscure rank.
        /// </summary>
        public DeformParameter()
            : base(new Nomen("Deform", "Squishy Deformation. A non-linear deformation in three-dimensional space.", "Params", "Geometric", 1, Rank.Obscure))
        { }

        /// <summary>
        /// Access falls back to tree access.
        /// </summary>
        public DeformParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        { }

        public DeformParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        { }

        /// <summary>
        /// Loading constructor; there are no fields of its own to restore.
        /// </summary>
        public DeformParameter(IReader reader)
            : base(reader)
        { }

        protected override IIcon IconInternal
        {
            // A standard icon is returned on each access.
            get { return StandardIcons.Parameters.Deform(); }
        }
    }
}
