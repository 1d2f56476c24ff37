/*
 * Composes two functions into one, with the first input as the outer function and the second as
 * the inner, so the output evaluates f(g(x)). The defaults put a parabola outside and a cosine
 * inside, so the component yields a result without any wiring.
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

    [IoId("00000000-79ac-41fd-8941-ce83e6876646")]
    [Author("ObleDor")]
    public sealed class ChainFunction : Component
    {
        public ChainFunction() : base(new Nomen("Function Chain", "Create a chain of two functions in the form $f(g(x))$.", "Maths", "Function")) { }
        public ChainFunction(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            ((Parameter<Function>)inputs.AddFunction("Outer Function", "f", "Outer function in chain.")).Set(new Grasshopper2.Types.Functions.Standard.ParabolaFunction());
            ((Parameter<Function>)inputs.AddFunction("Inner Function", "g", "Inner function in chain.")).Set(new Grasshopper2.Types.Functions.Standard.CosineFunction());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddFunction("Chain", "f(g)", "Chain of both input functions.");
        }

        /// <summary>
        /// The icon is the resource tied to the library chain function type.
        /// </summary>
        protected override IIcon IconInternal => AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.ChainFunction));

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Function f);
            access.GetItem(1, out Function g);

            // Argument order matters: f is applied to the output of g, so swapping the two inputs
            // gives g(f(x)), which is in general a different function.
            access.SetItem(0, new Grasshopper2.Types.Functions.Standard.ChainFunction(f, g));
        }
    }
}
