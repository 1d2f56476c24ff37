/*
 * Wraps four numeric inputs into a cosine function of the form a·cos(fx−o)+c. The defaults a=1,
 * f=1, o=0 and c=0 give a wave with unit amplitude and no horizontal or vertical shift.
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

    [IoId("00000000-f63c-4809-a4bc-fdf4988d8397")]
    [Author("ObleDor")]
    public sealed class CosineFunction : Component
    {
        public CosineFunction() : base(new Nomen("Cosine Function", "Create a cosine function in the form $f(x) = a·cos(fx-o)+c$.", "Maths", "Function", 2)) { }
        public CosineFunction(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            ((Parameter<double>)inputs.AddNumber("Amplitude", "a", "Amplitude of cosine wave.")).Set(1.0);
            ((Parameter<double>)inputs.AddNumber("Frequency", "f", "Frequency of cosine wave, as a multiple of $2π$.")).Set(1.0);
            ((Parameter<double>)inputs.AddNumber("Offset", "o", "Horizontal offset of cosine wave.")).Set(0.0);
            ((Parameter<double>)inputs.AddNumber("Constant", "c", "Vertical offset of cosine wave.")).Set(0.0);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddFunction("Result", "Fn", "Cosine function in the form $f(x) = a·cos(fx-o)+c$.");
        }

        /// <summary>
        /// The icon comes from the resource tied to the library cosine function type, not from this
        /// component.
        /// </summary>
        protected override IIcon IconInternal => AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.CosineFunction));

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out double a);
            access.GetItem(1, out double f);
            access.GetItem(2, out double o);
            access.GetItem(3, out double c);

            // Inputs are read by position and passed in the same a, f, o, c order. If the inputs
            // in AddInputs are reordered, the indices here must change with them, or the wrong
            // values reach the constructor.
            access.SetItem(0, new Grasshopper2.Types.Functions.Standard.CosineFunction(a, f, o, c));
        }
    }
}
