/*
 * Outputs the derivative of an input function, together with a flag that tells whether that
 * derivative is an approximation.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.Functions
{
    using AuthorAttribute = Grasshopper2.AuthorAttribute;

    [IoId("00000000-06dc-4fc9-8d12-1cc1a08a1dd9")]
    [Author("ObleDor")]
    public sealed class FunctionDerivative : Component
    {
        public FunctionDerivative() : base(new Nomen("Function Derivative", "Find the derivative of a function.", "Maths", "Function")) { }
        public FunctionDerivative(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            ((Parameter<Function>)inputs.AddFunction("Function", "f", "Function to evaluate.")).Set(new Grasshopper2.Types.Functions.Standard.CosineFunction());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddFunction("Derivative", "fʹ", "Derivative function of $f(x)$.");
            outputs.AddBoolean("Approximate", "~", "Indicates the derivative function is an approximation.");
        }

        /// <summary>
        /// The icon is taken from the resource of the library DerivativeFunction type.
        /// </summary>
        protected override IIcon IconInternal => AbstractIcon.FromResource(typeof(DerivativeFunction));

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Function f);
            // The derivative is read once and reused for both outputs, so the flag describes
            // exactly the function that is sent out.
            var d = f.Derivative;
            access.SetItem(0, d);
            // The flag depends only on whether the runtime type name contains
            // ApproximateDerivative. Any other type name gives false, so renaming that type would
            // turn the flag off.
            access.SetItem(1, d.GetType().Name.Contains("ApproximateDerivative"));
        }
    }
}
