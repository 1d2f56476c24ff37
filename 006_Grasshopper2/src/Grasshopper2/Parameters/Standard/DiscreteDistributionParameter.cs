using GrasshopperIO;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
namespace Grasshopper2.Parameters.Standard
{
    /// <summary>
    /// A discrete distribution parameter.
    /// </summary>
    [IoId("00000000-108E-40E0-8C3D-872A830221D2")]
    [Author("ObleDor")]
    public class DiscreteDistributionParameter
      : Parameter<Types.Random.DiscreteDistribution>
    {
        /// <summary>
        /// Initialise a new DiscreteDistributionParameter.
        /// </summary>
        public DiscreteDistributionParameter()
          : base(new Nomen("D-Distribution", "Discrete distribution. A discrete statistical probability distribution.", "Params", "Numeric", 3, Rank.Obscure))
        {
        }
        /// <summary>
        /// Initialise a new DiscreteDistributionParameter.
        /// </summary>
        public DiscreteDistributionParameter(Nomen nomen, Access access = Access.Tree)
          : base(nomen, access)
        {
        }
        /// <summary>
        /// Initialise a new DiscreteDistributionParameter.
        /// </summary>
        public DiscreteDistributionParameter(string name, string userName, string info, Access access = Access.Tree)
          : base(name, userName, info, access)
        {
        }
        /// <summary>
        /// Initialise a new DiscreteDistributionParameter.
        /// </summary>
        public DiscreteDistributionParameter(IReader reader)
          : base(reader)
        {
        }

        /// <inheritdoc/>
        protected override IIcon IconInternal => StandardIcons.Parameters.DDistribution;
    }
}
