/*
 * Models the function f(x)^g(x), where both the base and the exponent are functions. Y evaluates
 * both operands at the same x and raises one to the other. If the real power is undefined, Y falls
 * back to the real part of the complex power. ExponentiationFunctionUi exposes F and G as two
 * editable referent arguments and rebuilds the function from them.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using GrasshopperIO;
using System;
using System.Linq;
using System.Numerics;

namespace Grasshopper2.Types.Functions.Standard
{
    /// <summary>
    /// Represents an exponentiation operator.
    /// </summary>
    [IoId("00000000-2300-4A80-8304-FE7A18A728C2")]
    public sealed class ExponentiationFunction : FunctionFG<Function, Function>
    {
        private static readonly Nomen _nomen = new Nomen(
            "Exponentiation",
            "Raise one function to the power of another: $f(x)^{g(x)}$",
            "Operators", "Arithmetic",
            1, Rank.Obscure);

        /// <summary>Initializes an <see cref="ExponentiationFunction"/>.</summary>
        public ExponentiationFunction() : this(new CosineFunction(), new ScalarFunction(1.0)) { }

        /// <summary>Initializes an <see cref="ExponentiationFunction"/>.</summary>
        public ExponentiationFunction(Function f, Function g) : base(_nomen, f, g) { }

        /// <summary>Initializes an <see cref="ExponentiationFunction"/> from serialised archive data.</summary>
        public ExponentiationFunction(IReader reader) : base(reader) { }

        /// <inheritdoc/>
        public override string Notation
        {
            get
            {
                string fnotes = F.Notation;
                string gnotes = G.Notation;
                // Combines the operands' own notations, so nested functions read as pow(fnotes,
                // gnotes).
                return "pow(" + fnotes + ", " + gnotes + ")";
            }
        }

        /// <inheritdoc/>
        public override FunctionUi Ui => new ExponentiationFunctionUi(this);

        /// <inheritdoc/>
        public override double Y(double x)
        {
            double fy = F.Y(x);
            double gy = G.Y(x);

            // Math.Pow gives NaN for a negative base with a non-integer exponent.
            double y = Math.Pow(fy, gy);
            // Example: Math.Pow(-8, 1.0/3) is NaN. Complex.Pow returns the principal root, of size
            // 2 at angle π/3, so the real part used is 2·cos(π/3) = 1.
            if (double.IsNaN(y))
                y = Complex.Pow(fy, gy).Real;
            return y;
        }
    }

    [IoId("00000000-c1e2-46e2-9c7b-967d5d18ad10")]
    sealed class ExponentiationFunctionUi : FunctionUi<ExponentiationFunction>
    {
        public ExponentiationFunctionUi(ExponentiationFunction a)
            : base(a, UI.Icon.AbstractIcon.FromName("Exponentiation"))
        {
            // Arguments 0 and 1 start bound to the existing F and G. CreateFromArguments reads
            // them back by the same indices.
            Arguments.AddReferent(0, int.MinValue,
                new Nomen("F", "Base."), UiNumber.Standard(-10, 10, 2.71828182845904m, 6), a.F);
            Arguments.AddReferent(1, 0,
                new Nomen("G", "Exponent."), UiNumber.Standard(-10, 10, 0, 2), a.G);
        }
        public ExponentiationFunctionUi(IReader reader) : base(reader) { }

        protected override ExponentiationFunction CreateFromArguments()
        {
            return new ExponentiationFunction(
                Arguments[0].ToFunction(),
                Arguments[1].ToFunction());
        }

        /// <summary>
        /// The UI does not treat this function as continuous, because powers of arbitrary functions
        /// can jump or fall back to complex values.
        /// </summary>
        protected override bool AssumeContinuous => false;
    }
}
