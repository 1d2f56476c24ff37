/*
 * Editing UI for MinimumFunction, with function slots F in 0 and G in 1, seeded from the current
 * function. CreateFromArguments rebuilds it from those two slots in order.
 */
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-58c8-4866-9266-aa1bb642b164")]
    internal sealed class MinimumFunctionUi : FunctionUi<MinimumFunction>
    {
        public MinimumFunctionUi(MinimumFunction function) : base(function, AbstractIcon.FromName("MinimumFunction"))
        {
            // Both slots get the same number settings, -10 to 10 with default 0 and 2 decimals.
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "First function."), UiNumber.Standard(-10, 10, 0, 2), function.F);
            Arguments.AddReferent(1, 0, new Nomen("G", "Second function."), UiNumber.Standard(-10, 10, 0, 2), function.G);
        }

        public MinimumFunctionUi(IReader reader) : base(reader)
        { }

        protected override MinimumFunction CreateFromArguments()
        {
            // Argument 0 becomes F and argument 1 becomes G, matching the constructor's order.
            return new MinimumFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction());
        }
    }
}
