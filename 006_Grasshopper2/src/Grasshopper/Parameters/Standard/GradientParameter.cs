/*
 * Provides a tree-access parameter that holds colour gradients, with text parsing limited to the
 * gradient parser.
 */
using GrasshopperIO;
using Grasshopper.Parameters.Special;
using Grasshopper.Types.Colour;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-9EEF-462E-B314-4BA92AB62FF6")]
    public class GradientParameter : Parameter<Gradient>
    {
        /// <summary>
        /// The default constructor places the parameter in the Params/Data group with Normal rank
        /// and tree access.
        /// </summary>
        public GradientParameter()
          : base(new Nomen("Gradient", "Colour Gradient. A one-dimensional colour progression.", "Params", "Data", 2, Rank.Normal), Access.Tree)
        {
        }

        public GradientParameter(Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
          : base(nomen, access)
        {
        }

        public GradientParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
          : base(name, userName, info, access)
        {
        }

        public GradientParameter(IReader reader)
          : base(reader)
        {
        }

        protected override IIcon IconInternal
        {
            get
            {
                return StandardIcons.Parameters.Gradient();
            }
        }

        /// <summary>
        /// Succeeds only when Interpret reports that the gradient parser produced the result. Any
        /// other outcome yields a null gradient and false, so text read as something else is
        /// rejected rather than coerced.
        /// </summary>
        protected override bool TryParseTypedValue(string text, out Gradient value)
        {
            object obj;
            if (ValueObject.Interpret(text, Parser.Gradients, out obj) == Parser.Gradients)
            {
                value = (Gradient)obj;
                return true;
            }
            value = (Gradient)null;
            return false;
        }
    }
}
