/*
 * Component that describes the shape of an input tree without reading its items: the number of
 * lists, the path of each list, and the length of each list.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using System.Linq;
using DataTree = Grasshopper2.Data.Tree;

namespace DataComponents.Tree;

[IoId("00000000-6ad7-4f2b-b553-8640ee954832")]
[Author("ObleDor")]
public sealed class TreeTopology : Component
{
    public TreeTopology() : base(new Nomen("Tree Topology", "Extract the topology of a data tree.", "Data", "Tree", 0, Rank.Obscure))
    { }

    public TreeTopology(GrasshopperIO.IReader reader) : base(reader)
    { }

    protected override void AddInputs(InputAdder inputs)
    {
        inputs.AddGeneric("Tree", "Tr", "Tree to analyse.", Access.Tree);
        // The default data gives a small example tree that includes a null entry and one value
        // with a comment record written inline.
        inputs[0].PersistentDataWeak = Garden.ITreeFromIPears(new IPear[]
        {
            Pear<string>.Create("Tangerine"),
            Pear<string>.Create("Mandarin"),
            null,
            Pear<string>.Create("Kumquat", MetaData.Empty.Add(StandardNames.Record.Comment, "Small citrus native to South-East Asia."))
        });
    }

    protected override void AddOutputs(OutputAdder outputs)
    {
        outputs.AddInteger("List Count", "N", "Total number of lists in the tree.", Access.Item);
        outputs.AddPath("List Paths", "P", "The path associated with each list.", Access.Twig);
        outputs.AddInteger("List Lengths", "L", "Length of each list.", Access.Twig);
    }

    protected override void Process(IDataAccess access)
    {
        access.GetITree(0, out var tree);

        // The list count is a single item taken from PathCount.
        access.SetItem(0, tree.PathCount);
        // Paths are copied to an array in forward order. The lengths output is built from
        // AllTwigs, with each twig reduced to its LeafCount and gathered into an int array by the
        // spread expression.
        access.SetTwig(1, tree.Paths.Forwards.ToArray());
        access.SetTwig<int>(2, [.. tree.AllTwigs.Select(twig => twig.LeafCount)]);
    }
}
