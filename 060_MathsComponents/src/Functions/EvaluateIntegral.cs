/*
 * Computes the definite integral of an input function between two parameters and outputs it, or
 * warns when the result is NaN. Both limit inputs share the display name "Parameter" and are told
 * apart only by their nicknames a and b.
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

    [IoId("00000000-4706-4846-8e84-3d02816fdc16")]
    [Author("ObleDor")]
    public sealed class EvaluateIntegral : Component
    {
        public EvaluateIntegral() : base(new Nomen("Evaluate Integral", "Compute the integral of a function between two parameters.", "Maths", "Function")) { }
        public EvaluateIntegral(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            ((Parameter<Function>)inputs.AddFunction("Function", "F", "Function to evaluate.")).Set(new Grasshopper2.Types.Functions.Standard.ParabolaFunction());
            ((Parameter<double>)inputs.AddNumber("Parameter", "a", "Lower limit of integral.")).Set(0.0);
            ((Parameter<double>)inputs.AddNumber("Parameter", "b", "Upper limit of integral.")).Set(1.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddNumber("Integral", "F(x)", "Value of function integral in the domain $[a,b]$.");
        }

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Function f);
            access.GetItem(1, out double a);
            access.GetItem(2, out double b);

            // Integrate receives a and b in input order and nothing reorders them here. The
            // defaults integrate the default parabola from 0 to 1.
            double x = f.Integrate(a, b);
            // A NaN result leaves the output unset and raises a warning that quotes both limits.
            if (double.IsNaN(x)) access.AddWarning("Undefined integral.", $"Function {f.Nomen.Name}(x) has no defined integral between a={a:0.0######} and b={b:0.0######}.");
            else access.SetItem(0, x);
        }
    }
}
