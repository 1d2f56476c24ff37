/*
 * Evaluates the derivative of an input function at one parameter. Where that derivative is NaN, it
 * reports a warning instead of a value.
 */
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MathsComponents.Functions
{
    using AuthorAttribute = Grasshopper2.AuthorAttribute;

    [IoId("00000000-9bad-454f-9aed-eb72802b31a5")]
    [Author("ObleDor")]
    public sealed class EvaluateDerivative : Component
    {
        public EvaluateDerivative() : base(new Nomen("Evaluate Derivative", "Evaluate the derivative of a function at a given parameter.", "Maths", "Function", rank: Rank.Obscure)) { }
        public EvaluateDerivative(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            ((Parameter<Function>)inputs.AddFunction("Function", "F", "Function to evaluate.")).Set(new Grasshopper2.Types.Functions.Standard.ParabolaFunction());
            ((Parameter<double>)inputs.AddNumber("Parameter", "x", "Evaluation parameter.")).Set(0.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("Derivative", "fʹ(x)", "Value of function derivative at $x$.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Function f);
            access.GetItem(1, out double x);

            // The derivative is first obtained as a function in its own right through
            // f.Derivative, and that function is then sampled at x.
            double d = f.Derivative.Y(x);
            // On NaN the output is left unset. The format 0.0###### prints x=2 as 2.0 and x=0.125
            // as 0.125.
            if (double.IsNaN(d)) access.AddWarning("Undefined derivative.", $"Function {f.Nomen.Name}(x) has no defined derivative at x={x:0.0######}.");
            else access.SetItem(0, d);
        }
    }
}
