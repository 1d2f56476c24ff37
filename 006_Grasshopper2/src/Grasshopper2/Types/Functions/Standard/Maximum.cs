/*
 * Takes the pointwise maximum of two functions, F and G, and supplies its derivative and its
 * editor. Y evaluates both functions and treats NaN as a missing value, so where only one is
 * defined, that one's value is used. MaximumDerivative repeats the same comparison on the parent's
 * F and G. It returns the Derivative of whichever function Y would have picked. MaximumFunctionUi
 * exposes F and G as referents and builds a new MaximumFunction from them.
 */
using Grasshopper2.UI;
using Grasshopper2.UI.Graphing;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using System;

namespace Grasshopper2.Types.Functions.Standard
{
    [IoId("00000000-b15a-4d1d-8d1f-f5878c4cfdda")]
    public sealed class MaximumFunction : FunctionFG<Function, Function>
    {
        static readonly Nomen _nomen = new Nomen(
            name: "Maximum",
            info: "Maximum of two functions.",
            chapter: "Operators",
            section: "Limits",
            slot: 2,
            rank: Rank.Important);


        public MaximumFunction()
            : this(new CosineFunction(), new ScalarFunction(0)) { }
        public MaximumFunction(Function f, Function g)
            : base(_nomen, f, g) { }


        public MaximumFunction(IReader reader)
            : base(reader) { }


        protected override Function EmitDerivative() => new MaximumDerivative(this);


        public override FunctionUi Ui => new MaximumFunctionUi(this);


        public override string Notation => $"max({F.Notation}, {G.Notation})";


        public override double Y(double x)
        {
            double f = F.Y(x);
            double g = G.Y(x);

            // If both values are NaN, g is returned, so the result is NaN.
            if (double.IsNaN(f))
                return g;

            if (double.IsNaN(g))
                return f;

            return Math.Max(f, g);
        }
    }

    [IoId("00000000-fc31-4247-b62c-9e0ccf49538e")]
    internal sealed class MaximumDerivative : FunctionF<MaximumFunction>
    {
        public MaximumDerivative(MaximumFunction f)
            : base(new Nomen(
                name: "Maximumʹ",
                info: "The derivative of the Maximum function."), f) { }


        public MaximumDerivative(IReader reader)
            : base(reader) { }


        public override double Y(double x)
        {
            double f = F.F.Y(x);
            double g = F.G.Y(x);

            // Makes the same choice as Y. Ties go to G: with f = g = 1 the result is G's
            // derivative.
            if (double.IsNaN(f))
                return F.G.Derivative.Y(x);
            else if (double.IsNaN(g))
                return F.F.Derivative.Y(x);
            else if (f > g)
                return F.F.Derivative.Y(x);

            // Reached when f < g, when f equals g, and when both values are NaN.
            return F.G.Derivative.Y(x);
        }
    }

    [IoId("00000000-3e4d-4a86-a1d3-a9e1b054af94")]
    internal sealed class MaximumFunctionUi : FunctionUi<MaximumFunction>
    {
        public MaximumFunctionUi(MaximumFunction function)
            : base(function, AbstractIcon.FromName($"{nameof(MaximumFunction)}"))
        {
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "First function."), UiNumber.Standard(), function.F);
            // G's referent has F's argument as its parent.
            Arguments.AddReferent(1, 0, new Nomen("G", "Second function."), UiNumber.Standard(), function.G);
        }
        public MaximumFunctionUi(IReader reader)
            : base(reader) { }


        protected override MaximumFunction CreateFromArguments() =>
            new MaximumFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction());
    }
}
