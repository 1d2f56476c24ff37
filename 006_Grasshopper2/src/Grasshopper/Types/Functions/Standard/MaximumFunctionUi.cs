/*
 * Editing UI for MaximumFunction, with two function slots, F in 0 and G in 1, seeded from the
 * current function. CreateFromArguments rebuilds it from those slots in the same order.
 */
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-3e4d-4a86-a1d3-a9e1b054af94")]
    internal sealed class MaximumFunctionUi : FunctionUi<MaximumFunction>
    {
        public MaximumFunctionUi(MaximumFunction function) : base(function, AbstractIcon.FromName("MaximumFunction"))
        {
            // Both slots get the same number settings, -10 to 10 with default 0 and 2 decimals,
            // probably used when a slot holds a plain number.
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "First function."), UiNumber.Standard(-10, 10, 0, 2), function.F);
            Arguments.AddReferent(1, 0, new Nomen("G", "Second function."), UiNumber.Standard(-10, 10, 0, 2), function.G);
        }

        public MaximumFunctionUi(IReader reader) : base(reader)
        { }

        protected override MaximumFunction CreateFromArguments()
        {
            // Argument 0 becomes F and argument 1 becomes G, so the order given to the function
            // matches the constructor above.
            return new MaximumFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction());
        }
    }
}
