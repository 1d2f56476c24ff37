using System.Collections.Generic;
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace MathsComponents.Operators;

[IoId("00000000-e4fe-4f60-b2b5-28a52b3047ca"), Author("ObleDor")]
public sealed class Multiplication : Component
{
    public Multiplication() : base(new Nomen(nameof(Multiplication), "Multiply two or more values together.", "Maths", "Operator", 1, Rank.Normal, "op1"))
    {
    }

    public Multiplication(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // Named sequentially ("value A", "value B", ...) during parameter maintenance.
        inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Tree, Requirement.MayBeMissing);
        inputs.AddGeneric(string.Empty, string.Empty, string.Empty, Access.Tree, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Product", "Pr", "Multiplication result.", Access.Tree);
    }

    protected override IIcon IconInternal => AbstractIcon.FromResource(nameof(Multiplication), typeof(Maths));
    
    /// <summary>
    /// Inputs can be added at any position, but outputs are fixed.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index) => side == Side.Input;
    /// <summary>
    /// At least one input must always remain.
    /// </summary>
    public override bool CanRemoveParameter(Side side, int index) => side switch
    {
        Side.Output => false,
        Side.Input
            when base.Parameters.InputCount > 1 => true,
        _ => false
    };

    // When creating a new input at the given index, generate the new GenericParameter object for said input:
    public override void DoCreateParameter(Side side, int index, Grasshopper2.Undo.ActionList undo)
    {
        // New inputs are created with the same list access and optional status that
        // VariableParameterMaintenance enforces.
        base.Parameters.AddInput(new GenericParameter(Nomen.Empty, Access.Tree) { Requirement = Requirement.MayBeMissing }, undo);
    }

    // The component will call this function as a regenerator does it's own parameter checks.
    // You should use it to make desired changes to input/output parameters on a document (e.g. overriding access).
    // Note that this function is not called on new components but is called on Recompute, Undo/Redo & all file loads.
    public override void VariableParameterMaintenance()
    {
        // This first pass normalises access and clears fallback names before the renaming pass.
        // Without clearing, CreateUniqueInputName would treat the old letters as taken.
        foreach (IParameter input in base.Parameters.Inputs)
        {
            // All inputs must use list access.
            if (input.Access != Access.Tree)
            {
                if (input is AbstractParameter ab)
                    ab.OverrideAccess(Access.Tree);
            }

            // Regardless of state we should regenerate all requirements on all inputs.
            // In this case we are making all inputs optional.
            input.Requirement = Requirement.MayBeMissing;

            input.FallbackName = null; // Clear the given fallback name.
        }

        // Now we iterate through all the input parameters again to update the names & info.
        for (int d = 0; d < base.Parameters.InputCount; d++)
        {
            IParameter input = base.Parameters.Input(d); // Should always be fine to call.

            // For each input we can make the expected name.
            var name = base.Parameters.CreateUniqueInputName("{0}", "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            // Each call to CreateUniqueInputName returns the next free letter. It depends on the
            // names from the first pass having been cleared.
            input.FallbackName = name; // 0->A, 1->B etc.
            // Ordinals start at 1: d = 0 gives "first".
            input.ModifyNameAndInfo("Value " + name, "Optional " + (d + 1).ToEnglishOrdinal().ToLowerInvariant() + " value for multiplication.");
        }
    }

    protected override void Process(IDataAccess access)
    {
        // Gather all non-empty inputs and fold them together.
        var trees = new List<ITree>();
        for (int i = 0; i < access.CountIn; ++i)
        {
            // Unconnected or empty inputs are skipped, so they do not break or zero the product.
            if (access.GetITree(i, out var tree) && tree is { PathCount: > 0 })
                trees.Add(tree);
        }

        switch (trees.Count)
        {
            case 0:
                // With no data at all, nothing is output.
                return;
            case 1:
                // A single tree passes through unchanged because there is nothing to multiply it
                // with.
                access.SetTree(0, trees[0]);
                return;
        }

        var result = trees[0];
        // The product is folded left: ((A*B)*C)... Passing the solution token lets a cancelled
        // solution stop each bulk step.
        for (int i = 1; i < trees.Count; ++i)
            result = Arithmetic.ApplyBulk(Arithmetic.Operation.Mul, result, trees[i], access.Solution.Token);

        access.SetTree(0, result);
    }
}
