/*
 * Wraps an incoming Function in the library MirrorFunction, which reflects it horizontally at the
 * position given by the mirror parameter. Process reads the function and the parameter and outputs
 * the wrapper without further checks.
 */
#pragma warning disable CA1812


using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;

namespace MathsComponents.Functions;

[IoId("00000000-64be-4fb7-a218-dfd16c29dbd0")]
[Author("ObleDor")]
public sealed class MirrorFunction : Component
{
    public MirrorFunction()
      : base(new Nomen("Mirror Function", "Mirror an existing function horizontally.", "Maths", "Function", 10, Rank.Vital))
    {
    }

    public MirrorFunction(GrasshopperIO.IReader reader) : base(reader) { }

    protected override void AddInputs(InputAdder inputs)
    {
        // Defaults are a sine function mirrored at 0, so the component produces output when
        // nothing is connected.
        inputs.AddFunction("Function", "Fn", "Function to mirror.").Set(new Grasshopper2.Types.Functions.Standard.SineFunction());
        inputs.AddNumber("Mirror", "Mr", "Mirror plane parameter.").Set(0.0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Result", "Fn", "Mirrored function.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource("MirrorFunction", typeof(Grasshopper2.Maths));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Function f);
        access.GetItem(1, out double mirror);

        Function result = new Grasshopper2.Types.Functions.Standard.MirrorFunction(f, mirror);
        access.SetItem(0, result);
    }
}
