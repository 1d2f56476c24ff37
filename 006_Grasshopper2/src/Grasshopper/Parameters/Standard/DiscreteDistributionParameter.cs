/*
 * Declares a document parameter for discrete probability distributions, identified for storage by
 * a fixed identifier. Its constructors forward to the generic base, which handles data, access and
 * persistence, and the class overrides only its icon.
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
    /// data of type DiscreteDistribution.
    /// </summary>
    [IoId("00000000-108E-40E0-8C3D-872A830221D2")]
    public class DiscreteDistributionParameter : Parameter<Types.Random.DiscreteDistribution>
    {
        /// <summary>
        /// Default constructor: sets the name, description and Params/Numeric placement at Obscure
        /// rank.
        /// </summary>
        public DiscreteDistributionParameter()
            : base(new Nomen("D-Distribution", "Discrete distribution. A discrete statistical probability distribution.", "Params", "Numeric", 3, Rank.Obscure))
        { }

        /// <summary>
        /// Without an explicit access, tree access is used.
        /// </summary>
        public DiscreteDistributionParameter(Nomen nomen, Access access = Access.Tree)
            : base(nomen, access)
        { }

        public DiscreteDistributionParameter(string name, string userName, string info, Access access = Access.Tree)
            : base(name, userName, info, access)
        { }

        /// <summary>
        /// Loading constructor; the base reads all stored state.
        /// </summary>
        public DiscreteDistributionParameter(IReader reader)
            : base(reader)
        { }

        protected override IIcon IconInternal
        {
            // The icon is created from the standard set on every get.
            get { return StandardIcons.Parameters.DDistribution(); }
        }
    }
}
