/*
 * Holds three components that wrap input functions in library functions which reshape their
 * output. One is an absolute function that takes a second function as its base-line; the other two
 * limit a single function to the positive or the negative realm. Each reads its inputs by position
 * in Process and emits one new function. Icons are looked up by each class's own name, with
 * Grasshopper2.Maths as the type argument.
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

    /// <summary>
    /// Combines an input function with a limit function. The limit input defaults to the integer 0
    /// converted to a Function, so an unwired limit uses that constant as the base-line.
    /// </summary>
    [IoId("00000000-7176-4859-bb38-309c55d53778")]
    [Author("ObleDor")]
    public sealed class AbsoluteFunction : Component
    {
        public AbsoluteFunction() : base(new Nomen("Absolute Function", "Create the absolute of a function with a variable base-line.", "Maths", "Function", 3)) { }
        public AbsoluteFunction(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            ((Parameter<Function>)inputs.AddFunction("Input Function", "In", "Input function whose values will be made absolute.")).Set(new Grasshopper2.Types.Functions.Standard.LinearFunction());
            ((Parameter<Function>)inputs.AddFunction("Limit Function", "Lm", "Limit function which controls the base-line value.")).Set((Function)0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddFunction("Result", "Fn", "The absolute of the input function.");
        }

        /// <summary>
        /// nameof keeps the resource key tied to the class name, so renaming this class also
        /// changes which icon resource is requested.
        /// </summary>
        protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource(nameof(AbsoluteFunction), typeof(Grasshopper2.Maths));

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Function a);
            access.GetItem(1, out Function b);

            // The input function goes first and the limit second; swapping them would make the
            // limit the function that is made absolute.
            access.SetItem(0, new Grasshopper2.Types.Functions.Standard.AbsoluteFunction(a, b));
        }
    }

    /// <summary>
    /// Single-input wrapper that limits a function to the positive realm. It differs from
    /// NegativeFunction below only in its identifier, names, icon and the library type it builds.
    /// </summary>
    [IoId("00000000-b4ac-40de-9e28-afdfc6828962")]
    [Author("ObleDor")]
    public sealed class PositiveFunction : Component
    {
        public PositiveFunction() : base(new Nomen("Positive Function", "Limit the outputs of a function to the positive realm.", "Maths", "Function", 3)) { }
        public PositiveFunction(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            ((Parameter<Function>)inputs.AddFunction("Input Function", "In", "Function to limit.")).Set(new Grasshopper2.Types.Functions.Standard.LinearFunction());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddFunction("Result", "Fn", "The limited input function.");
        }

        protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource(nameof(PositiveFunction), typeof(Grasshopper2.Maths));

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Function a);

            // The input goes straight to the library PositiveFunction constructor, with no checks
            // here.
            access.SetItem(0, new Grasshopper2.Types.Functions.Standard.PositiveFunction(a));
        }
    }

    /// <summary>
    /// Mirror of PositiveFunction that builds the library NegativeFunction. Its IoId must stay
    /// distinct from those of the other two components in this file.
    /// </summary>
    [IoId("00000000-6ee1-44d5-b751-16f2cd2d11c1")]
    [Author("ObleDor")]
    public sealed class NegativeFunction : Component
    {
        public NegativeFunction() : base(new Nomen("Negative Function", "Limit the outputs of a function to the negative realm.", "Maths", "Function", 3)) { }
        public NegativeFunction(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            ((Parameter<Function>)inputs.AddFunction("Input Function", "In", "Function to limit.")).Set(new Grasshopper2.Types.Functions.Standard.LinearFunction());
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddFunction("Result", "Fn", "The limited input function.");
        }

        protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource(nameof(NegativeFunction), typeof(Grasshopper2.Maths));

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out Function a);

            access.SetItem(0, new Grasshopper2.Types.Functions.Standard.NegativeFunction(a));
        }
    }
}
