/*
 * Returns the larger of two inputs of any type by handing both to Arithmetic.Apply with the Max
 * operation. A failure comes back as an Exception object rather than being thrown, and it is
 * reported as an error instead of an output.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MathsComponents.Operators;

[IoId("00000000-0530-4079-a40a-45150236966d"), Author("ObleDor")]
public sealed class Maximum : Component
{
    public Maximum() : base(new Nomen(nameof(Maximum), "Find the maximum of two values.", "Maths", "Operator", 40, Rank.Normal))
    {
    }

    public Maximum(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // Defaults of 1 and 0 let the component produce a result (1) before anything is connected.
        inputs.AddGeneric("Value A", "A", "First value.").Set(1);
        inputs.AddGeneric("Value B", "B", "Second value.").Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Result", "M", "Maximum of values.");
    }

    protected override void Process(IDataAccess access)
    {
        // Get the lhs
        access.GetItem(0, out object a);

        // Get the rhs
        access.GetItem(1, out object b);

        var m = Arithmetic.Apply(Arithmetic.Binary.Max, a, b);
        if (m is Exception e)
        {
            access.AddError("Maximum failure", e.Message);
            return;
        }

        access.SetItem(0, m);
    }
}
