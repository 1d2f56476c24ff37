/*
 * Wraps a base function F and evaluates its derivative. The derivative is taken once from
 * F.Derivative at construction and falls back to the constant zero when F offers none. Integration
 * reverses this: the definite integral is F(x1) - F(x0), and the emitted integral is F shifted to
 * pass through zero at x=0. DerivativeFunctionUi exposes F as a single referent argument and
 * rebuilds the operator from it.
 */
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;
using GrasshopperIO;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-E7EF-4CA4-BA45-593FB17B0A3A")]
    public sealed class DerivativeFunction : FunctionF<Function>
    {
        static readonly Nomen _nomen = new Nomen(
            "Derivative",
             "Returns the derivative of a function: fʹ(x)",
            @"Operators",
            "Calculus",
            0,
            Rank.Important);

        public DerivativeFunction() : this(new ParabolaFunction(0.2, 0, 0))
        {

        }
        public DerivativeFunction(Function f) : base(_nomen, f)
        {
            // Caching here means Y never asks F for its derivative again.
            CachedDerivative = f.Derivative ?? new ConstantFunction(0);
        }

        public DerivativeFunction(IReader reader) : base(reader)
        {
            CachedDerivative = F.Derivative ?? new ConstantFunction(0);
        }

        public override FunctionUi Ui { get { return new DerivativeFunctionUi(this); } }

        Function CachedDerivative { get; }

        public override double Y(double x)
        {
            if (CachedDerivative == null)
                return 0;
            return CachedDerivative.Y(x);
        }
        /// <summary>
        /// Integrating F' needs no sampling, only F at the two ends. Example: F(x)=x² over [1, 3]
        /// gives 9 - 1 = 8.
        /// </summary>
        public override double Integrate(double x0, double x1)
        {
            double y0 = F.Y(x0);
            return F.Y(x1) - y0;
        }
        /// <summary>
        /// An integral of F' is F plus any constant, so subtracting F(0) picks the one that is zero
        /// at x=0. Example: F(x)=x²+3 gives x². When F(0) is NaN or exactly zero, F is returned as
        /// is.
        /// </summary>
        protected override Function EmitIntegral()
        {
            var @base = F;
            // extract constant from base function.
            double constant = @base.Y(0);
            if (double.IsNaN(constant) || constant == 0.0)
            {
                return @base;
            }
            else
            {
                return @base - (Function)constant;
            }
        }
    }

    [IoId("00000000-8007-4a14-9d4c-0cce8aac2d59")]
    sealed class DerivativeFunctionUi : FunctionUi<DerivativeFunction>
    {
        public DerivativeFunctionUi(DerivativeFunction function) : base(function, AbstractIcon.FromName("DerivativeFunction"))
        {
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base function"), UiNumber.Standard(-10, 10, 0m, 2), function.F);
        }
        public DerivativeFunctionUi(IReader reader) : base(reader)
        {
        }

        protected override DerivativeFunction CreateFromArguments()
        {
            return new DerivativeFunction(Arguments[0].ToFunction());
        }
    }
}
