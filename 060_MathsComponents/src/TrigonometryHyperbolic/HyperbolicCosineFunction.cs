using System.Numerics;
using Grasshopper2;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.TrigonometryHyperbolic
{
    /// <summary>
    /// This class implements the hyperbolic cosine function component.
    /// It inherits from a base class of type HyperbolicTrigComponent.
    /// </summary>
    [IoId("00000000-ED06-4B9D-8F73-DB2B9F0BBF31")]
    [Author("SamT")]
    public sealed class HyperbolicCosineFunction : HyperbolicTrigComponent
    {
        /// <summary>
        /// The name and info become the menu entry; FunctionName, not this name, appears in the
        /// port descriptions.
        /// </summary>
        public HyperbolicCosineFunction() : base("Hyperbolic Cosine", "Compute the hyperbolic cosine of an angle.")
        { }

        /// <summary>
        /// Needed so saved files containing this component can be read back.
        /// </summary>
        public HyperbolicCosineFunction(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override string FunctionName => "cosh";

        /// <inheritdoc />
        protected override IIcon IconInternal => AbstractIcon.FromResource("Cosh", GetType());

        /// <inheritdoc />
        protected override double Function(double x) => x.Cosh();

        /// <inheritdoc />
        protected override Complex Function(Complex x) => x.Cosh();
    }
}
