/*
 * Derivative of a MaximumFunction, where F is that Maximum and F.F and F.G are its two inputs. At
 * each x it evaluates both inputs and returns the derivative of whichever is larger.
 */
using GrasshopperIO;
using Grasshopper.UI;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-fc31-4247-b62c-9e0ccf49538e")]
    internal sealed class MaximumDerivative : FunctionF<MaximumFunction>
    {
        public MaximumDerivative(MaximumFunction f) : base(new Nomen("Maximumʹ", "The derivative of the Maximum function."), f)
        { }

        public MaximumDerivative(IReader reader) : base(reader)
        { }

        public override double Y(double x)
        {
            var y1 = F.F.Y(x);
            var y2 = F.G.Y(x);

            // A NaN input is ignored, matching MaximumFunction.Y. If both are NaN, G's derivative
            // is used.
            if (double.IsNaN(y1)) return F.G.Derivative.Y(x);
            if (double.IsNaN(y2)) return F.F.Derivative.Y(x);

            // On a tie, G's derivative is chosen. For cos and 0 at x = 0, 1 > 0, so the slope is
            // that of cos.
            return y1 > y2
                ? F.F.Derivative.Y(x)
                : F.G.Derivative.Y(x);
        }
    }
}
