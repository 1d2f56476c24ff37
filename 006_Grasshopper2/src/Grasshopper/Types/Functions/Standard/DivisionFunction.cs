/*
 * Divides one function by another, f(x)/g(x), and returns NaN wherever g is exactly zero. Its
 * derivative is built from operator expressions on the child functions by the quotient rule. The
 * UI exposes dividend and divisor as referent arguments and tells the graph not to assume
 * continuity, since the quotient can jump at poles.
 */
using System;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-EF48-4785-92FB-1EB16FC2FF9A")]
    public sealed class DivisionFunction : FunctionFG<Function, Function>
    {
        static readonly Nomen _nomen = new Nomen(
            "Division",
            "Ratio of two functions: f(x)/g(x)",
            @"Operators",
            "Arithmetic",
            1);

        public DivisionFunction() : this(new CosineFunction(), new LinearFunction(0.2, 0)) { }
        public DivisionFunction(Function f, Function g) : base(_nomen, f, g) { }

        public DivisionFunction(IReader reader) : base(reader)
        {
        }

        public override FunctionUi Ui
        {
            get { return new DivisionFunctionUi(this); }
        }

        public override string Notation
        {
            get { return "(" + F.Notation + ")/(" + G.Notation + ")"; }
        }
        /// <summary>
        /// The local named f holds the divisor's value. Only an exact 0 gives NaN, so values near
        /// zero give large finite results.
        /// </summary>
        public override double Y(double x)
        {
            double f = G.Y(x);
            if (f.Equals(0))
                return double.NaN;

            return F.Y(x) / f;
        }
        /// <summary>
        /// Quotient rule (f'g - fg')/g². When both derivatives and both operands are
        /// ApproximateDerivative instances, one ApproximateDerivative of this quotient is returned
        /// instead of the symbolic expression.
        /// </summary>
        protected override Function EmitDerivative()
        {
            var df = F.Derivative;
            var dg = G.Derivative;

            if (df is ApproximateDerivative && dg is ApproximateDerivative && F is ApproximateDerivative && G is ApproximateDerivative)
                return new ApproximateDerivative(this, 0);

            return (df * G - F * dg) / (G * G);
        }
    }

    [IoId("00000000-8cdc-4c8d-be11-0124089faf4f")]
    sealed class DivisionFunctionUi : FunctionUi<DivisionFunction>
    {
        public DivisionFunctionUi(DivisionFunction function) : base(function, AbstractIcon.FromName("Division"))
        {
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Dividend."), UiNumber.Standard(-10, 10, 0m, 2), function.F);
            Arguments.AddReferent(1, 0, new Nomen("G", "Divisor."), UiNumber.Standard(-10, 10, 1m, 2), function.G);
        }
        public DivisionFunctionUi(IReader reader) : base(reader)
        {
        }

        /// <summary>
        /// Index 0 is the dividend and index 1 the divisor, matching the order of the referents
        /// added in the constructor.
        /// </summary>
        protected override DivisionFunction CreateFromArguments()
        {
            Function f = Arguments[0].ToFunction();
            Function g = Arguments[1].ToFunction();
            return new DivisionFunction(f, g);
        }

        protected override bool AssumeContinuous
        {
            get { return false; }
        }
    }
}
