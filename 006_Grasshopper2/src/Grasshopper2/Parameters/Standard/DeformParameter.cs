/*
 * Declares the parameter that carries Deform values, non-linear spatial deformations that can bend
 * straight lines into curves. It has only a default nomen, custom-nomen constructors, a
 * deserialising constructor and an icon; all data handling comes from the generic Parameter base.
 */
using System.ComponentModel.Design.Serialization;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Conversion;
using Grasshopper2.Types.Shapes;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using static Grasshopper2.Prose;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;

namespace Grasshopper2.Parameters.Standard
{
    [IoId("00000000-63b5-477a-bcbc-0f578fca5a6a")]
    [Author("JaneDoe")]
    public class DeformParameter : Parameter<Deform>
    {
        /// <summary>
        /// The default nomen files the parameter under Params/Geometric in slot 1 with obscure
        /// rank.
        /// </summary>
        public DeformParameter()
            : base(new Nomen
                   (
                       "Deform",
                       "Squishy Deformation. A non-linear deformation in three-dimensional space, i.e. when lines are deformed, they may become curved.",
                       "Params", "Geometric",
                       1, Rank.Obscure)) { }

        /// <summary>
        /// Allows components to declare Deform inputs or outputs under their own nomen, with tree
        /// access by default.
        /// </summary>
        public DeformParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access) { }

        public DeformParameter(string name, string userName, string info,
                               Access access = Access.Tree)
            : base(name, userName, info, access) { }

        #region I/O

        /// <summary>
        /// Reads only what the base stores.
        /// </summary>
        public DeformParameter(IReader reader) : base(reader) { }

        #endregion

        #region Icons

        protected override IIcon IconInternal => StandardIcons.Parameters.Deform;

        #endregion
    }
}
