/*
 * Editing UI for MultiplicationFunction, with a base function in slot 0 and a factor function in
 * slot 1. Both are seeded from the current function, and CreateFromArguments rebuilds the product
 * from those slots.
 */
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-6c04-4d77-9ad4-3a4c5041a435")]
    internal sealed class MultiplicationFunctionUi : FunctionUi<MultiplicationFunction>
    {
        public MultiplicationFunctionUi(MultiplicationFunction function) : base(function, AbstractIcon.FromName("Multiplication"))
        {
            // Both slots get the same number settings, -10 to 10 with default 0 and 2 decimals.
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Base."), UiNumber.Standard(-10, 10, 0, 2), function.F);
            Arguments.AddReferent(1, 0, new Nomen("G", "Factor."), UiNumber.Standard(-10, 10, 0, 2), function.G);
        }

        public MultiplicationFunctionUi(IReader reader) : base(reader)
        { }

        protected override MultiplicationFunction CreateFromArguments()
        {
            // Slot 0 becomes F and slot 1 becomes G, matching the constructor's order.
            return new MultiplicationFunction(Arguments[0].ToFunction(), Arguments[1].ToFunction());
        }
    }
}
