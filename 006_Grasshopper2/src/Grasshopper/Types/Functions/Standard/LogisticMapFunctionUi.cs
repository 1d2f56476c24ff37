/*
 * Editing UI for the logistic map. Argument 0 is the wrapped function and argument 1 is a numeric
 * Maximum. CreateFromArguments rebuilds the function from those two slots, reading them by index.
 */
using System;
using Eto.Forms;
using GrasshopperIO;
using Grasshopper.UI;
using Grasshopper.UI.Graphing;
using Grasshopper.UI.Icon;

namespace Grasshopper.Types.Functions.Standard
{
    [IoId("00000000-cda1-430e-bdfe-4c92b8eac888")]
    internal sealed class LogisticMapFunctionUi : FunctionUi<LogisticMapFunction>
    {
        public LogisticMapFunctionUi(LogisticMapFunction function) : base(function, AbstractIcon.FromName("LogisticMapFunction"))
        {
            Arguments.AddReferent(0, int.MinValue, new Nomen("F", "Logistic input"), UiNumber.Standard(-10, 10, 0, 2), function.F);
            var nom = new Nomen("Maximum", "The maximum and slope of the logistic map.");
            // Math.Max keeps the upper end of the number's range at 10 or at the current Maximum,
            // whichever is larger. A Maximum of 25, for example, still fits with a range up to 25.
            var num = new UiNumber(3, (decimal)function.Maximum, 0, Math.Max(10, (decimal)function.Maximum));
            Arguments.AddScalar(1, 0, nom, num);
        }

        public LogisticMapFunctionUi(IReader reader) : base(reader)
        { }

        protected override LogisticMapFunction CreateFromArguments()
        {
            // Slot 1 holds the Maximum and slot 0 the function, which is the reverse of the
            // constructor's parameter order.
            return new LogisticMapFunction(Arguments[1].ToScalar(), Arguments[0].ToFunction());
        }
    }
}
