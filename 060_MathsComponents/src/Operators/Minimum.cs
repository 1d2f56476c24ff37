/*
 * Returns the smaller of two inputs of any type by handing both to Arithmetic.Apply with the Min
 * operation. A failure comes back as an Exception object rather than being thrown, and it is
 * reported as an error with no output set.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MathsComponents.Operators;

[IoId("00000000-8326-4921-af0d-9ef0d0d062b9"), Author("ObleDor")]
public sealed class Minimum : Component
{
    public Minimum() : base(new Nomen(nameof(Minimum), "Find the minimum of two values.", "Maths", "Operator", 40, Rank.Normal))
    {
    }

    public Minimum(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // Defaults of 1 and 0 let the component produce a result (0) before anything is connected.
        inputs.AddGeneric("Value A", "A", "First value.").Set(1);
        inputs.AddGeneric("Value B", "B", "Second value.").Set(0);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Result", "M", "Minimum of values.");
    }

    protected override void Process(IDataAccess access)
    {
        // Get the lhs
        access.GetItem(0, out object a);

        // Get the rhs
        access.GetItem(1, out object b);

        var m = Arithmetic.Apply(Arithmetic.Binary.Min, a, b);
        if (m is Exception e)
        {
            access.AddError("Minimum failure", e.Message);
            return;
        }

        access.SetItem(0, m);
    }
}
