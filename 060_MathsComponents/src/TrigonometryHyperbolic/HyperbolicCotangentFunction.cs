using System.Numerics;
using Grasshopper2;
using Grasshopper2.Doc.Attributes;
using static Grasshopper2.Maths;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.TrigonometryHyperbolic
{
    /// <summary>
    /// This class implements the hyperbolic cotangent function component.
    /// It inherits from a base class of type HyperbolicTrigComponent.
    /// </summary>
    [IoId("00000000-C58C-4768-82F9-C25685422F4A")]
    [Author("SamT")]
    public sealed class HyperbolicCotangentFunction : HyperbolicTrigComponent
    {
        /// <summary>
        /// The name and info become the menu entry; FunctionName, not this name, appears in the
        /// port descriptions.
        /// </summary>
        public HyperbolicCotangentFunction() : base("Hyperbolic Cotangent", "Compute the hyperbolic cotangent of an angle.")
        { }

        /// <summary>
        /// Needed so saved files containing this component can be read back.
        /// </summary>
        public HyperbolicCotangentFunction(IReader reader) : base(reader)
        { }

        /// <inheritdoc />
        protected override string FunctionName => "coth";

        /// <inheritdoc />
        protected override IIcon IconInternal => AbstractIcon.FromResource("Coth", GetType());

        /// <inheritdoc />
        protected override double Function(double x) => x.Coth();

        /// <inheritdoc />
        protected override Complex Function(Complex x) => x.Coth();
    }
}
