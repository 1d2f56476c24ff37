/*
 * Editing UI for MoveFunction, with a source origin grip in slot 0, a unit grip in slot 1 and the
 * wrapped function in slot 2. The grips start at the function's Origin and Handle.
 * CreateFromArguments rebuilds the function from all three slots in order.
 */
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-efca-4e3e-8421-7a277fe07a26")]
    internal sealed class MoveFunctionUi : FunctionUi<MoveFunction>
    {
        public MoveFunctionUi(MoveFunction function) : base(function, AbstractIcon.FromName("MoveFunction"))
        {
            var nomF = new Nomen("F", "Base function to transform.");
            var nomSo = new Nomen("Source Origin", "Origin vertex for source space.");
            var nomSu = new Nomen("Source Unit", "Unit vertex for source space.");

            var nomTo = new Nomen("Target Origin", "Origin vertex for target space.");
            var nomTu = new Nomen("Target Unit", "Unit vertex for target space.");

            Arguments.AddVector(0, nomSo, function.Origin);
            // The unit grip is drawn as an arrow with a circle around the origin grip. Only its
            // distance from the origin affects the result.
            Arguments.AddVector(1, 0, nomSu, function.Handle, GripShape.SolidArrow, GripFlourish.CircleAroundParent);
            Arguments.AddReferent(2, 0, nomF, UiNumber.Standard(-10, 10, 0, 2), function.F);
        }

        public MoveFunctionUi(IReader reader) : base(reader)
        { }

        protected override MoveFunction CreateFromArguments()
        {
            // Slot 0 becomes Origin, slot 1 Handle and slot 2 the function, matching the
            // constructor's parameter order.
            return new MoveFunction(Arguments[0].ToVector(), Arguments[1].ToVector(), Arguments[2].ToFunction());
        }
    }
}
