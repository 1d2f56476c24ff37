/*
 * Wraps a base Function so its values are bounded by optional lower and upper limit functions. A
 * boolean chooses between removing the parts that exceed the limits and holding them at the limit.
 * AddInputs defines the four-input layout. The reading constructor brings a layout with only three
 * inputs up to four, which Process relies on when it reads index 3.
 */
#pragma warning disable CA1812


using Grasshopper2.Types.Functions;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using Grasshopper2.Parameters.Standard;

namespace MathsComponents.Functions;

[IoId("00000000-2b57-4742-9087-54f8f98f65f1")]
[Author("ObleDor")]
public sealed class LimitFunction : Component
{
    public LimitFunction()
      : base(new Nomen("Limit Function", "Clip a function to a lower and upper limit.", "Maths", "Function", 3, Rank.Vital))
    {
    }

    public LimitFunction(GrasshopperIO.IReader reader) : base(reader)
    {
        // A saved layout with three inputs lacks the Clip parameter. One is built with the same
        // name and nickname as in AddInputs, set to false and appended as input 3, and both limits
        // are marked optional to match the current definitions.
        if (Parameters.InputCount == 3)
        {
            BooleanParameter clip = new BooleanParameter(new Nomen("Clip", "Clip function when it exceeds the limits.", null, null, 0, Rank.Normal), Grasshopper2.Parameters.Access.Item) { UserName = "Cl" };
            clip.Set(false);

            Parameters.Input(1).Requirement = Grasshopper2.Parameters.Requirement.MayBeMissing;
            Parameters.Input(2).Requirement = Grasshopper2.Parameters.Requirement.MayBeMissing;

            Parameters.AddInput(clip, null);
        }
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddFunction("Base Function", "Fn", "Function to clip.").Set(new Grasshopper2.Types.Functions.Standard.CosineFunction());
        // The cast makes the lower limit default to the constant function 0. The upper limit has
        // no default, so only a lower bound applies until one is connected.
        inputs.AddFunction("Lower Limit", "Ll", "Optional lower limit.", requirement: Grasshopper2.Parameters.Requirement.MayBeMissing).Set((Function)0);
        inputs.AddFunction("Upper Limit", "Ul", "Optional upper limit.", requirement: Grasshopper2.Parameters.Requirement.MayBeMissing);
        // Per its labels, false means Limit mode: the result takes the limit values wherever the
        // base function exceeds them.
        inputs.AddBoolean("Clip", "Cl", "Clip function when it exceeds the limits.", ("Clip", "The function doesn't exist when it exceeds the limits."), ("Limit", "The function adopts the values of the limits when it exceeds them.")).Set(false);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddFunction("Result", "Fn", "Limited function.");
    }

    protected override Grasshopper2.UI.Icon.IIcon IconInternal => Grasshopper2.UI.Icon.AbstractIcon.FromResource("ClipFunction", typeof(Grasshopper2.Maths));

    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out Function f);
        access.GetItem(1, out Function a);
        access.GetItem(2, out Function b);
        access.GetItem(3, out bool clip);

        Function result = new Grasshopper2.Types.Functions.Standard.LimitFunction(f, a, b, clip);
        access.SetItem(0, result);
    }
}
