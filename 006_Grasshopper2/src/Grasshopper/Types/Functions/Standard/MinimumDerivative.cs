/*
 * Derivative of a MinimumFunction, where F is that Minimum and F.F and F.G are its inputs. At each
 * x it returns the derivative of whichever input is smaller.
 */
using GrasshopperIO;
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-ac8f-4497-b3c9-15a5c2824d80")]
    internal sealed class MinimumDerivative : FunctionF<MinimumFunction>
    {
        public MinimumDerivative(MinimumFunction f) : base(new Nomen("Minimumʹ", "The derivative of the Minimum function."), f)
        { }

        public MinimumDerivative(IReader reader) : base(reader)
        { }

        public override double Y(double x)
        {
            var y1 = F.F.Y(x);
            var y2 = F.G.Y(x);

            // A NaN input is ignored, matching MinimumFunction.Y. If both are NaN, G's derivative
            // is used.
            if (double.IsNaN(y1)) return F.G.Derivative.Y(x);
            if (double.IsNaN(y2)) return F.F.Derivative.Y(x);

            // On a tie, G's derivative is chosen. For cos and 0 at x = π, -1 < 0, so the slope is
            // that of cos.
            return y1 < y2
                ? F.F.Derivative.Y(x)
                : F.G.Derivative.Y(x);
        }
    }
}
