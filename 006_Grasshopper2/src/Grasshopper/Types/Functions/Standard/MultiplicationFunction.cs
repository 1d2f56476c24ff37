/*
 * Pointwise product of two functions F and G. Y multiplies their values at x. EmitDerivative uses
 * the product rule F·g′ + G·f′, built from the inputs' own derivatives through Function operators.
 * A single numeric derivative of the whole product is used only when both inputs and both of their
 * derivatives are approximate.
 */
using GrasshopperIO;
using Rhino.Geometry;
using Grasshopper.UI.Graphing;
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    /// <summary>
    /// MultiplicationFunction represents the mathematical function
    /// f(x) = f(x) · g(x)
    /// that can be used in equations.
    /// </summary>
    [IoId("00000000-BD9C-40AC-9BA3-8354555CF7FC")]
    public sealed class MultiplicationFunction : FunctionFG<Function, Function>
    {
        private static readonly Nomen _nomen = new Nomen("Multiplication", "Product of two functions: f(x)·g(x)", "Operators", "Arithmetic", 1, Rank.Important);

        /// <summary>
        /// Multiplying cos by the constant 1 makes the default graph equal to cos.
        /// </summary>
        public MultiplicationFunction() : this(new CosineFunction(), new ScalarFunction(1.0))
        { }

        public MultiplicationFunction(Function f, Function g) : base(_nomen, f, g)
        { }

        public MultiplicationFunction(IReader reader) : base(reader)
        { }

        public override FunctionUi Ui => new MultiplicationFunctionUi(this);

        public override string Notation => $"({F.Notation})·({G.Notation})";

        public override double Y(double x)
        {
            return F.Y(x) * G.Y(x);
        }

        protected override Function EmitDerivative()
        {
            var f = F.Derivative;
            var g = G.Derivative;
            // This takes a numeric derivative of the product itself rather than combining four
            // approximations.
            if (f is ApproximateDerivative && g is ApproximateDerivative && F is ApproximateDerivative && G is ApproximateDerivative)
            {
                return new ApproximateDerivative(this, 0);
            }
            else
            {
                // Product rule with f = F′ and g = G′. For F = cos and G = 1, this is cos·0 +
                // 1·(−sin).
                return F * g + G * f;
            }
        }
    }
}
