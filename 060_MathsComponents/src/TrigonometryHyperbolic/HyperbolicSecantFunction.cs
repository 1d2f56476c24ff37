using System.Numerics;
using Grasshopper2;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.TrigonometryHyperbolic
{
    /// <summary>
    /// This class implements the hyperbolic secant function component.
    /// It inherits from a base class of type HyperbolicTrigComponent.
    /// </summary>
    [IoId("00000000-6D2E-489D-9B96-378CB0E6592C")]
    [Author("SamT")]
    public sealed class HyperbolicSecantFunction : HyperbolicTrigComponent
    {
        /// <summary>
        /// The name and info become the menu entry; FunctionName, not this name, appears in the
        /// port descriptions.
        /// </summary>
        public HyperbolicSecantFunction() : base("Hyperbolic Secant", "Compute the hyperbolic secant of an angle.")
        { }

        /// <summary>
        /// Needed so saved files containing this component can be read back.
        /// </summary>
        public HyperbolicSecantFunction(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override string FunctionName => "sech";

        /// <inheritdoc />
        protected override IIcon IconInternal => AbstractIcon.FromResource("Sech", GetType());

        /// <inheritdoc />
        protected override double Function(double x) => x.Sech();

        /// <inheritdoc />
        protected override Complex Function(Complex x) => x.Sech();
    }
}
