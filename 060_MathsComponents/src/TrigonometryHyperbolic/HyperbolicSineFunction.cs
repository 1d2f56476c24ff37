using System.Numerics;
using Grasshopper2;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.TrigonometryHyperbolic
{
    /// <summary>
    /// This class implements the hyperbolic sine function component.
    /// It inherits from a base class of type HyperbolicTrigComponent.
    /// </summary>
    [IoId("00000000-1B77-47B4-83BA-FF746559E60C")]
    [Author("SamT")]
    public sealed class HyperbolicSineFunction : HyperbolicTrigComponent
    {
        /// <summary>
        /// The name and info become the menu entry; FunctionName, not this name, appears in the
        /// port descriptions.
        /// </summary>
        public HyperbolicSineFunction() : base("Hyperbolic Sine", "Compute the hyperbolic sine of an angle.")
        { }

        /// <summary>
        /// Needed so saved files containing this component can be read back.
        /// </summary>
        public HyperbolicSineFunction(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override string FunctionName => "sinh";

        /// <inheritdoc />
        protected override IIcon IconInternal => AbstractIcon.FromResource("Sinh", GetType());

        /// <inheritdoc />
        protected override double Function(double x) => x.Sinh();

        /// <inheritdoc />
        protected override Complex Function(Complex x) => x.Sinh();
    }
}
