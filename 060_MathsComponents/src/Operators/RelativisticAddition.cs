using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Extensions;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MathsComponents.Operators;

[IoId("00000000-64fb-4679-aa49-0ad8f138ca4e"), Author("ObleDor")]
public sealed class RelativisticAddition : Component
{
    public RelativisticAddition() : base(new Nomen("Relativistic Addition", "Add two or more values together using relativistic limits.", "Maths", "Operator", 1, Rank.Normal, "op9"))
    {
    }

    public RelativisticAddition(IReader reader) : base(reader)
    {
    }

    protected override void AddInputs(InputAdder inputs)
    {
        // Addition limit, aka speed of light.
        inputs.AddNumber("Limit", "↑", "Upper limit of the system, i.e. the 'speed of light'.").Set(1.0);

        // 1 & 2 are the input arguments (v, u).
        inputs.AddNumber(string.Empty, string.Empty, string.Empty, Access.Item, Requirement.MayBeMissing);
        inputs.AddNumber(string.Empty, string.Empty, string.Empty, Access.Item, Requirement.MayBeMissing);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddNumber("Sum", "Sm", "Relativistic summation result.");
    }

    /// <summary>
    /// Index 0 is the limit, so new inputs can only be created after it.
    /// </summary>
    public override bool CanCreateParameter(Side side, int index) => side == Side.Input && index > 0;

    /// <summary>
    /// The limit and at least two value inputs must always remain.
    /// </summary>
    public override bool CanRemoveParameter(Side side, int index) => side switch
    {
        Side.Output => false,
        Side.Input
            when base.Parameters.InputCount > 2 && index > 0 => true,
        _ => false
    };

    // When creating a new input at the given index, generate the new NumberParameter object for said input:
    public override void DoCreateParameter(Side side, int index, Grasshopper2.Undo.ActionList undo)
    {
        // New value inputs are created with list access, while the initial ones use item access.
        // Process reads them with GetItem either way.
        base.Parameters.AddInput(new NumberParameter(Nomen.Empty, Access.Twig) { Requirement = Requirement.MayBeMissing }, undo);
    }

    // The component will call this function as a regenerator does it's own parameter checks.
    // You should use it to make desired changes to input/output parameters on a document (e.g. overriding access).
    // Note that this function is not called on new components but is called on Recompute, Undo/Redo & all file loads.
    public override void VariableParameterMaintenance()
    {
        // The loop starts at 1 so the limit input keeps its own name.
        for (int d = 1; d < base.Parameters.InputCount; d++)
        {
            IParameter input = base.Parameters.Input(d); // Should always be fine to call.

            // Regardless of state we should regenerate all requirements on all value inputs.
            // In this case we are making all value inputs optional.
            input.Requirement = Requirement.MayBeMissing;

            // Update the names & info.
            var name = base.Parameters.CreateUniqueInputName("{0}", "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            input.FallbackName = name;
            // d already starts at 1 because of the limit input, so the first value input is
            // labelled "first".
            input.ModifyNameAndInfo("Value " + name, "Optional " + d.ToEnglishOrdinal().ToLowerInvariant() + " value for relativistic addition.");
        }
    }

    protected override void Process(IDataAccess access)
    {
        // Collect and verify the upper limit.
        access.GetItem<double>(0, out double limit);
        // This only reports an error and does not return. A zero limit then makes limitSqr
        // infinite, and the range check below rejects every non-zero value.
        if (limit <= 0)
            access.AddError("Invalid Limit", $"The limit must be a strictly positive value.");

        // This is the inverse of the squared limit (1/c²). For example, a limit of 2 gives 0.25.
        double limitSqr = 1 / (limit * limit);
        double result = 0;
        for (int i = 1; i < access.CountIn; ++i)
        {
            if (access.GetItem<double>(i, out double v))
            {
                // The limit itself is excluded, so magnitudes must stay strictly below it. This
                // keeps the denominator positive.
                if (v >= limit || v <= -limit)
                {
                    access.AddError("Invalid Operand", $"Values may not exceed the limit.");
                    return;
                }

                if (v != 0)
                    result = (result + v) / (1 + result * v * limitSqr);
            }
        }

        // With no values supplied, the sum is 0.
        access.SetItem(0, result);
    }
}
