/*
 * Wraps another function and maps each of its outputs to −1, 0 or 1, with a zero derivative and a
 * notation of Sign(...) around the inner function's notation.
 */
using System;
using Grasshopper.UI;
using GrasshopperIO;
namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-e804-481e-a54b-f0f0ce270709")]
    public sealed class SignFunction : FunctionF<Function>
    {
        static readonly Nomen _nomen = new Nomen(
            "Sign",
            "Returns the sign of a function.",
            "Operators",
            "Map",
            1,
            Rank.Hidden);

        public SignFunction(Function f) : base(_nomen, f) { }

        public SignFunction(IReader reader) : base(reader) { }

        protected override Function EmitDerivative()
        {
            return (Function)0;
        }

        public override string Notation => "Sign(" + F.Notation + ")";

        public override double Y(double x)
        {
            double y = F.Y(x);
            // NaN is checked first because Math.Sign throws on a NaN argument; NaN is passed
            // through instead.
            return double.IsNaN(y) ? double.NaN : Math.Sign(y);
        }
    }
}
