/*
 * Pointwise maximum of two functions F and G, used to clip one function against another. Y
 * evaluates both and keeps the larger. EmitDerivative returns a MaximumDerivative that
 * re-evaluates both inputs to pick which input's slope applies. It has no state of its own beyond
 * the two functions.
 */
using System;
using GrasshopperIO;
using Grasshopper.UI.Graphing;
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-b15a-4d1d-8d1f-f5878c4cfdda")]
    public sealed class MaximumFunction : FunctionFG<Function, Function>
    {
        private static readonly Nomen _nomen = new Nomen("Maximum", "Maximum of two functions.", "Operators", "Limits", 2, Rank.Important);
        /// <summary>
        /// The default compares cos against 0, which flattens every negative half of the cosine to
        /// zero.
        /// </summary>
        public MaximumFunction() : this(new CosineFunction(), new ScalarFunction(0.0))
        { }

        public MaximumFunction(Function f, Function g) : base(_nomen, f, g)
        { }

        public MaximumFunction(IReader reader) : base(reader)
        { }

        protected override Function EmitDerivative()
        {
            return new MaximumDerivative(this);
        }

        public override FunctionUi Ui => new MaximumFunctionUi(this);

        public override string Notation => $"max({F.Notation}, {G.Notation})";

        public override double Y(double x)
        {
            var y1 = F.Y(x);
            var y2 = G.Y(x);

            // NaN in one input returns the other. Math.Max alone would return NaN here. If both
            // are NaN, the result is NaN.
            if (double.IsNaN(y1)) return y2;
            if (double.IsNaN(y2)) return y1;

            return Math.Max(y1, y2);
        }
    }
}
