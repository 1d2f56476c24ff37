using System.Numerics;
using Grasshopper2;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.TrigonometryHyperbolic
{
    /// <summary>
    /// This class implements the hyperbolic tangent function component.
    /// It inherits from a base class of type HyperbolicTrigComponent.
    /// </summary>
    [IoId("00000000-3812-4E58-81C8-77C423449516")]
    [Author("SamT")]
    public sealed class HyperbolicTangentFunction : HyperbolicTrigComponent
    {
        /// <summary>
        /// The name and info become the menu entry; FunctionName, not this name, appears in the
        /// port descriptions.
        /// </summary>
        public HyperbolicTangentFunction() : base("Hyperbolic Tangent", "Compute the hyperbolic tangent of an angle.")
        { }

        /// <summary>
        /// Needed so saved files containing this component can be read back.
        /// </summary>
        public HyperbolicTangentFunction(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override string FunctionName => "tanh";

        /// <inheritdoc />
        protected override IIcon IconInternal => AbstractIcon.FromResource("Tanh", GetType());

        /// <inheritdoc />
        protected override double Function(double x) => x.Tanh();

        /// <inheritdoc />
        protected override Complex Function(Complex x) => x.Tanh();
    }
}
