/*
 * Pointwise minimum of two functions F and G. Y evaluates both and keeps the smaller, ignoring a
 * NaN side. EmitDerivative returns a MinimumDerivative that re-evaluates both inputs to pick the
 * matching slope. Apart from the two functions it holds no state.
 */
using System;
using GrasshopperIO;
using Grasshopper.UI.Graphing;
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-16A1-4DEF-9444-F71BB5B9FA6C")]
    public sealed class MinimumFunction : FunctionFG<Function, Function>
    {
        private static readonly Nomen _nomen = new Nomen("Minimum", "Minimum of two functions.", "Operators", "Limits", 2, Rank.Important);
        /// <summary>
        /// The default takes min(cos x, 0), keeping only the negative halves of the cosine.
        /// </summary>
        public MinimumFunction() : this(new CosineFunction(), new ScalarFunction(0.0))
        { }

        public MinimumFunction(Function f, Function g) : base(_nomen, f, g)
        { }

        public MinimumFunction(IReader reader) : base(reader)
        { }

        protected override Function EmitDerivative()
        {
            return new MinimumDerivative(this);
        }

        public override FunctionUi Ui => new MinimumFunctionUi(this);

        public override string Notation => $"min({F.Notation}, {G.Notation})";

        public override double Y(double x)
        {
            var y1 = F.Y(x);
            var y2 = G.Y(x);

            // NaN in one input returns the other, where Math.Min would give NaN. If both are NaN,
            // the result is NaN.
            if (double.IsNaN(y1)) return y2;
            if (double.IsNaN(y2)) return y1;

            return Math.Min(y1, y2);
        }
    }
}
