/*
 * Component that hands a single depth value to the tree's WithTrimmedPaths and outputs the
 * resulting tree.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using DataTree = Grasshopper2.Data.Tree;
using DataPath = Grasshopper2.Data.Path;

namespace DataComponents.Tree;

[IoId("00000000-20fc-4e2f-93bd-7d72887901fb")]
[Author("ObleDor")]
public sealed class TrimTree : Component
{
    public TrimTree() : base(new Nomen("Trim Tree", "Trim a tree by merging lists which share the last N elements of their paths.", "Data", "Tree", 10, Rank.Obscure))
    { }

    public TrimTree(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Tree", "Tr", "Tree to trim.", Access.Tree);
        // Depth is read with tree access, so Process must extract and check a single value itself.
        inputs.AddInteger("Depth", "Dp", "Trimming depth.", new UiInteger(1, 0, 20), Access.Tree);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Tree", "Tr", "Trimmed tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
        access.GetITree(0, out var tree);

        // The output is written only when a single depth value is obtained; otherwise nothing is
        // set.
        if (access.GetSingularTreeValue<int>(1, "trimming depth", out var depth))
        {
            // Depth is brought into the range from 0 to the length of the longest path, with
            // messages labelled "trimming depth". For a longest path of 3 elements, a depth of 5
            // lies outside that range.
            access.RectifyDomain(ref depth, (0, tree.Paths.Longest.Length), "trimming depth");
            access.SetTree(0, tree.WithTrimmedPaths(depth));
        }
    }
}
