/*
 * Component that redistributes the items of one tree into the list structure of a guide tree. Leaf
 * counts must match first; WithTopology then builds the result from the guide.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using DataTree = Grasshopper2.Data.Tree;

namespace DataComponents.Tree;

[IoId("00000000-b69d-4bd8-aac9-b6008bad0f84")]
[Author("ObleDor")]
public sealed class UnflattenTree : Component
{
    public UnflattenTree() : base(new Nomen("Unflatten Tree", "Unflatten a tree by copying the topology of another tree.", "Data", "Tree", 20, Rank.Obscure))
    { }

    public UnflattenTree(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Tree", "Tr", "Tree to unflatten.", Access.Tree);
        inputs.AddGeneric("Guide", "Gd", "Guide tree whose topology to copy.", Access.Tree);
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddGeneric("Tree", "Tr", "Unflattened tree.", Access.Tree);
    }

    protected override void Process(IDataAccess access)
    {
        access.GetITree(0, out var tree);
        access.GetITree(1, out var guide);

        // This check runs before anything else. A tree of 6 leaves fits a guide with lists of 2
        // and 4 items. A guide with 5 leaves stops here with an error naming both inputs and
        // writes no output.
        if (tree.LeafCount != guide.LeafCount)
        {
            access.AddError
            (
                $"The '{access.NameIn(0)}' and '{access.NameIn(1)}' inputs are mismatched.",
                "For a successful unflattening operation, the input and the guide tree must have the same number of leaves."
            );

            return;
        }

        // This is reached only when the leaf counts agree, so a tree with no lists returns without
        // writing output.
        if (tree.PathCount == 0) return;

        access.SetTree(0, tree.WithTopology(guide));
    }
}
