using System.Numerics;
using Grasshopper2;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.TrigonometryHyperbolic
{
    /// <summary>
    /// This class implements the hyperbolic cosecant function component.
    /// It inherits from a base class of type HyperbolicTrigComponent.
    /// </summary>
    [IoId("00000000-3B78-43B7-A6C4-173435705D86")]
    [Author("SamT")]
    public sealed class HyperbolicCosecantFunction : HyperbolicTrigComponent
    {
        /// <summary>
        /// The name and info become the menu entry; FunctionName, not this name, appears in the
        /// port descriptions.
        /// </summary>
        public HyperbolicCosecantFunction() : base("Hyperbolic Cosecant", "Compute the hyperbolic cosecant of an angle.")
        { }

        /// <summary>
        /// Needed so saved files containing this component can be read back.
        /// </summary>
        public HyperbolicCosecantFunction(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override string FunctionName => "csch";

        /// <inheritdoc />
        protected override IIcon IconInternal => AbstractIcon.FromResource("Csch", GetType());

        /// <inheritdoc />
        protected override double Function(double x) => x.Csch();

        /// <inheritdoc />
        protected override Complex Function(Complex x) => x.Csch();
    }
}
