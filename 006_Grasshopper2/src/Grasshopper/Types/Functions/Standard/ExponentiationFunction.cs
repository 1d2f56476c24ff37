/*
 * Raises one function to the power of another, f(x)^g(x), and exposes both as referent arguments
 * in its UI. Powers that Math.Pow cannot give as a real number, such as a negative base with a
 * fractional exponent, fall back to the real part of the complex power. The UI also turns off the
 * graph's continuity assumption.
 */
using System;
using System.Numerics;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-2300-4A80-8304-FE7A18A728C2")]
    public sealed class ExponentiationFunction : FunctionFG<Function, Function>
    {
        static readonly Nomen _nomen = new Nomen(
            "Exponentiation",
            "Raise one function to the power of another: f(x)^g(x)",
            @"Operators",
            "Arithmetic",
            1,
            Rank.Obscure);

        /// <summary>
        /// Default is cosine raised to a scalar power of 1.
        /// </summary>
        public ExponentiationFunction() : this(new CosineFunction(), new ScalarFunction(1)) { }
        public ExponentiationFunction(Function f, Function g) : base(_nomen, f, g) { }

        public ExponentiationFunction(IReader reader) : base(reader)
        {
        }

        public override FunctionUi Ui
        {
            get { return new ExponentiationFunctionUi(this); }
        }
        /// <summary>
        /// Example: b=-8, p=1/3: Math.Pow gives NaN, Complex.Pow gives the principal root 1+1.732i,
        /// so Y returns 1 rather than -2.
        /// </summary>
        public override double Y(double x)
        {
            double b = F.Y(x);
            double p = G.Y(x);

            double bp = Math.Pow(b, p);
            if (double.IsNaN(bp))
                bp = Complex.Pow(b, p).Real;

            return bp;
        }
    }

    [IoId("00000000-c1e2-46e2-9c7b-967d5d18ad10")]
    sealed class ExponentiationFunctionUi : FunctionUi<ExponentiationFunction>
    {
        public ExponentiationFunctionUi(ExponentiationFunction f) : base(f, AbstractIcon.FromName("Exponentiation"))
        {
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base."), UiNumber.Standard(-10, 10, 2.71828182845904m, 6), f.F);
            Arguments.AddReferent(1, 0, new Nomen("G", "Exponent."), UiNumber.Standard(-10, 10, 0m, 2), f.G);
        }
        public ExponentiationFunctionUi(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Index 0 is the base and index 1 the exponent, matching the constructor.
        /// </summary>
        protected override ExponentiationFunction CreateFromArguments()
        {
            Function f = Arguments[0].ToFunction();
            Function g = Arguments[1].ToFunction();
            return new ExponentiationFunction(f, g);
        }

        protected override bool AssumeContinuous
        {
            get { return false; }
        }
    }
}
