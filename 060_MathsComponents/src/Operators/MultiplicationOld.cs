/*
 * Multiplies exactly two data trees by passing both to Arithmetic.ApplyBulk with the Mul operation
 * and the solution's token, then writes the returned tree straight to the output. It is marked
 * Obsolete and reuses the Multiplication name and icon resource, so it presents itself under the
 * same name as the variable-input Multiplication component.
 */
using System;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.Operators;

[IoId("00000000-2183-4076-b7ae-8b24c62d7bf4"), Author("ObleDor"), Obsolete]
public sealed class MultiplicationOld : Component
{
    public MultiplicationOld() : base(new Nomen(nameof(Multiplication), "Multiply two values together.", "Maths", "Operator", 1, Rank.Normal, "op1"))
    {
    }

    public MultiplicationOld(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Value A", "A", "First value for multiplication.", Access.Tree, Requirement.MayBeMissing);
        inputs.AddGeneric("Value B", "B", "Second value for multiplication.", Access.Tree, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Product", "Pr", "Multiplication result.", Access.Tree);
    }

    protected override IIcon IconInternal => AbstractIcon.FromResource(nameof(Multiplication), typeof(Maths));

    protected override void Process(IDataAccess access)
    {
        // Return values are ignored, so a missing input still goes to ApplyBulk as whatever
        // GetITree produced.
        access.GetITree(0, out ITree tree0);
        access.GetITree(1, out ITree tree1);
        var result = Arithmetic.ApplyBulk(Arithmetic.Operation.Mul, tree0, tree1, access.Solution.Token);
        access.SetTree(0, result);
    }
}
