/*
 * Declares a document parameter that carries continuous distribution values and registers it for
 * file storage under a fixed identifier. Every constructor passes its arguments straight to the
 * generic base, which handles the data; the only thing this class adds is its icon.
 */
using System;
using Grasshopper.Doc;
using Grasshopper.UI.Icon;
using Grasshopper.UI;
using GrasshopperIO;

namespace Grasshopper.Parameters.Standard
{
    /// <summary>
    /// Specific instance of a Grasshopper Goo Parameter to handle
    /// data of type ContinuousDistribution.
    /// </summary>
    [IoId("00000000-FAA1-4ABD-8A8D-9D32DCA7348F")]
    public class ContinuousDistributionParameter : Parameter<Types.Random.ContinuousDistribution>
    {
        /// <summary>
        /// Default constructor: supplies the display name, description and Params/Numeric
        /// placement, at Obscure rank.
        /// </summary>
        public ContinuousDistributionParameter()
            : base(new Nomen("C-Distribution", "Continuous distribution. A continuous statistical probability distribution.", "Params", "Numeric", 3, Rank.Obscure))
        { }

        /// <summary>
        /// When no access is given, the parameter takes tree access.
        /// </summary>
        public ContinuousDistributionParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        { }

        public ContinuousDistributionParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        { }

        /// <summary>
        /// Used when loading. The base reads all stored state, because this class stores nothing of
        /// its own.
        /// </summary>
        public ContinuousDistributionParameter(IReader reader)
            : base(reader)
        { }

        protected override IIcon IconInternal
        {
            // A new icon instance is requested on each get.
            get { return StandardIcons.Parameters.CDistribution(); }
        }
    }
}
