/*
 * Component that reports four counts for an input tree: leaves, actual values, nulls, and values
 * carrying meta data. Process reads the whole tree in one call and writes each count as a single
 * integer item.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using static Grasshopper2.Maths;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using DataTree = Grasshopper2.Data.Tree;
using Grasshopper2.Parameters.Special;

namespace DataComponents.Tree;

[IoId("00000000-a856-430f-b2d1-3681c0a0b319")]
[Author("ObleDor")]
public sealed class TreeStatistics : Component
{
    public TreeStatistics() : base(new Nomen("Tree Statistics", "Calculate various statistics of the items contained in a data tree.", "Data", "Tree", 0, Rank.Obscure))
    { }

    public TreeStatistics(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Tree", "Tr", "Tree to analyse.", Access.Tree, Requirement.MustExist);
        // The default data holds four entries, one of them null and one carrying a comment record,
        // so every output has a non-zero example. The comment text is looked up from the Kumquat
        // entry in Constants rather than written inline.
        inputs[0].PersistentDataWeak = Garden.ITreeFromIPears(new IPear[]
        {
            Pear<string>.Create("Tangerine"),
            Pear<string>.Create("Mandarin"),
            null,
            Pear<string>.Create("Kumquat", MetaData.Empty.Add(StandardNames.Record.Comment, Constants.TryFind("Kumquat").Nomen.Info))
        });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInteger("Length", "N", "Total number of items in the tree.", Access.Item);
        outputs.AddInteger("Values", "V", "Number of actual values in the tree.", Access.Item);
        outputs.AddInteger("Nulls", "Ø", "Number of nulls in the tree.", Access.Item);
        outputs.AddInteger("Metas", "M", "Number of values with associated meta data.", Access.Item);
    }

    protected override void Process(IDataAccess access)
    {
        access.GetITree(0, out var tree);

        // A missing tree produces four zeros instead of leaving the outputs empty, so downstream
        // components still receive counts.
        if (tree is null)
        {
            access.SetItem(0, 0);
            access.SetItem(1, 0);
            access.SetItem(2, 0);
            access.SetItem(3, 0);
        }
        else
        {
            // Output indices follow the order of AddOutputs: LeafCount, ItemCount, NullCount,
            // MetaCount. Reordering either place without the other swaps the reported numbers.
            access.SetItem(0, tree.LeafCount);
            access.SetItem(1, tree.ItemCount);
            access.SetItem(2, tree.NullCount);
            access.SetItem(3, tree.MetaCount);
        }
    }
}
