/*
 * Declares a document parameter that holds continuous statistical probability distributions, with
 * a default nomen, custom-nomen constructors, a deserialising constructor and its icon; all data
 * handling is inherited from the generic Parameter base.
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
using Grasshopper2.Types.Random;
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
    [IoId("00000000-FAA1-4ABD-8A8D-9D32DCA7348F")]
    [Author("JaneDoe")]
    public class ContinuousDistributionParameter : Parameter<ContinuousDistribution>
    {
        /// <summary>
        /// The default nomen files the parameter under Params/Numeric in slot 3 with obscure rank,
        /// so it is not shown as prominently as normal-rank parameters.
        /// </summary>
        public ContinuousDistributionParameter()
            : base(new Nomen
                   (
                       "C-Distribution",
                       "Continuous distribution. A continuous statistical probability distribution.",
                       "Params", "Numeric",
                       3, Rank.Obscure)) { }

        /// <summary>
        /// Lets a component reuse this parameter type with its own nomen; access defaults to a full
        /// data tree.
        /// </summary>
        public ContinuousDistributionParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access) { }

        public ContinuousDistributionParameter(string name, string userName, string info,
                                               Access access = Access.Tree)
            : base(name, userName, info, access) { }

        #region I/O

        /// <summary>
        /// Deserialising constructor; it adds no fields of its own, so everything read comes from
        /// the base.
        /// </summary>
        public ContinuousDistributionParameter(IReader reader) : base(reader) { }

        #endregion

        #region Icons

        protected override IIcon IconInternal => StandardIcons.Parameters.CDistribution;

        #endregion
    }
}
