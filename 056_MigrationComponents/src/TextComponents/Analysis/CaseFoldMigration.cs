/*
 * Passes two texts through, folding both to upper case with the invariant culture unless the
 * Sensitive flag is true, so that a later comparison of the outputs ignores case.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Parameters;
using GrasshopperIO;

namespace TextComponents.Analysis;

/// <summary>
/// Folds two texts to upper case, which Grasshopper 1 component migrations use to fake case insensitivity.
/// </summary>
[IoId("00000000-9a46-477a-9f8f-4288e59f5022"), Author("ObleDor")]
public sealed class CaseFoldMigration : MigrationAideComponent
{
    
    public CaseFoldMigration() : base("Case Fold", "Convert two texts to upper case for a comparison which ignores case.", "Text", "Analysis")
    {
        
    }
    
    public CaseFoldMigration(GrasshopperIO.IReader reader) : base(reader)
    {
        
    }
    
    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddText("First Text", "A", "First text to fold.");
        inputs.AddText("Second Text", "B", "Second text to fold.");
        // Defaults to true, so with nothing wired the texts come out unchanged.
        inputs.AddBoolean("Sensitive", "S", "True if the comparison is case sensitive, which leaves both texts alone.").Set(true);
    }
    
    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddText("First Text", "A", "First text, in upper case unless the comparison is case sensitive.");
        outputs.AddText("Second Text", "B", "Second text, in upper case unless the comparison is case sensitive.");
    }
    
    protected override void Process(IDataAccess access)
    {
        access.GetItem(0, out string? first);
        access.GetItem(1, out string? second);
        // One flag drives both texts, so they are either both folded or both left alone.
        access.GetItem(2, out bool sensitive);
        
        // With Sensitive false, "Abc" and "aBC" both come out as "ABC"; a null text stays null
        // through the conditional access.
        access.SetItem(0, sensitive ? first : first?.ToUpperInvariant());
        access.SetItem(1, sensitive ? second : second?.ToUpperInvariant());
    }
}
