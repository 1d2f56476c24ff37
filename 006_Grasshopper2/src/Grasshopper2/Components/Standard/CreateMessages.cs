/*
 * A component with two optional text inputs and no outputs, which raises its inputs as messages on
 * itself. Each solve turns non-blank warning text into a warning and non-blank error text into an
 * error, so a graph can report its own problems. The reader constructor builds the component from
 * saved data.
 */
using Grasshopper2.Doc.Attributes;
using Grasshopper2.Documentation;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Components.Standard {

/// <summary>Creator of warning and error messages.</summary>
[IoId("00000000-946f-4561-ac8b-838a9683b735")]
[Author("RobinT")]
public sealed class CreateMessages: Component {
    
    /// <summary>
    /// Rank.Obscure, with a sort index of 7 in the Params Util group.
    /// </summary>
    public CreateMessages() : base(new Nomen(
        "Make Message",
        "Create warning or error messages.",
        "Params",
        "Util",
        7,
        Rank.Obscure
    )) {
    }

    public CreateMessages(IReader reader): base(reader) {
    }

    protected override void AddInputs(InputAdder inputs) {
        
        inputs.AddText(
            "Warnings",
            "Wr",
            "Warning messages",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MayBeMissing
        );

        inputs.AddText(
            "Errors",
            "Er",
            "Error messages",
            Grasshopper2.Parameters.Access.Item,
            Grasshopper2.Parameters.Requirement.MayBeMissing
        );
    }

    protected override void AddOutputs(OutputAdder outputs) {
        
    }

    /// <summary>
    /// The two inputs are checked independently, so one solve can raise a warning and an error
    /// together. Missing or whitespace-only text raises nothing.
    /// </summary>
    protected override void Process(IDataAccess access) {

        // Warning message
        if (access.GetItem(0, out string warning)) {

            if (!string.IsNullOrWhiteSpace(warning)) {
                access.AddWarning(warning, string.Empty);
            }
        }

        // Error message
        if (access.GetItem(1, out string error)) {

            if (!string.IsNullOrWhiteSpace(error)) {
                access.AddError(error, string.Empty);
            }
        }
    }
}
}
