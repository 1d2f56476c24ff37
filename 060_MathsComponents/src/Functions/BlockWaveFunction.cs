/*
 * Turns an offset, a size and a transition ratio into a block wave function. The inputs describe
 * one central block by its start position, its elevation and its extent. Process converts these
 * into the start and end positions and the low and high levels that the library constructor takes.
 * The ratio is bounded to the unit range before it is used.
 */
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Types.Functions.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.Functions
{
    using AuthorAttribute = Grasshopper2.AuthorAttribute;

    [IoId("00000000-9699-4227-91d0-a55125831bb4")]
    [Author("ObleDor")]
    public sealed class BlockWaveFunction : Component
    {
        public BlockWaveFunction() : base(new Nomen("Block Function", "Create a block wave function.", "Maths", "Function", 2)) { }
        public BlockWaveFunction(IReader reader) : base(reader) { }

        protected override void AddInputs(InputAdder inputs)
        {
            ((Parameter<double>)inputs.AddNumber("Horizontal Offset", "x", "Start of central block.")).Set(0);
            ((Parameter<double>)inputs.AddNumber("Vertical Offset", "y", "Elevation of central block.")).Set(0);
            ((Parameter<double>)inputs.AddNumber("Width", "w", "Width of entire block, from low to high.")).Set(2.0);
            ((Parameter<double>)inputs.AddNumber("Height", "h", "Height of block.")).Set(1.0);
            inputs.AddNumber("Ratio", "r", "Transition ratio from low to high within block.", new UiNumber(3, 0.5M, 0, 1));
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddFunction("Result", "Fn", "Block function.");
        }

        protected override IIcon IconInternal => AbstractIcon.FromResource(typeof(Grasshopper2.Types.Functions.Standard.BlockWaveFunction));

        protected override void Process(IDataAccess access)
        {
            access.GetItem(0, out double x);
            access.GetItem(1, out double y);
            access.GetItem(2, out double w);
            access.GetItem(3, out double h);
            access.GetItem(4, out double r);

            // Whatever the input widget allows, Clip bounds r by 0 and 1 here, so a wired-in 1.3
            // arrives as 1.0 and −0.2 as 0.0.
            r = r.Clip(0.0, 1.0);

            // Width and height become end values: with the defaults x=0, w=2, y=0 and h=1, the
            // block spans 0 to 2 horizontally and 0 to 1 vertically, so the call receives (0, 2,
            // r, 0, 1).
            access.SetItem(0, new Grasshopper2.Types.Functions.Standard.BlockWaveFunction(x, x + w, r, y, y + h));
        }
    }
}
