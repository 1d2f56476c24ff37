/*
 * Stamps every non-null item in each twig of a tree with a Data.Index meta data entry equal to its
 * position in that twig. The tree is then rebuilt on the same paths. DecodeIndex reads this entry
 * back to restore the order.
 */
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.UI;

namespace DataComponents.Tree
{
    [Author("ObleDor")]
    [IoId("00000000-D55D-4728-B7BD-339C6D1B3C02")]
    public sealed class EncodeIndex : Component
    {
        public EncodeIndex() : base(new Nomen("Encode Index", "Assign the `Data.Index` meta data to all items in each list based on their current position.", "Data", "List", 11, Rank.Normal))
        { }
        public EncodeIndex(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("List", "Li", "List whose items to encode.", Access.Tree);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("List", "Li", "List with index-encoded items.", Access.Tree);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITree(0, out ITree tree);
            var twigs = new ITwig[tree.PathCount];

            // really, the assumption of twigs having names is baked into the datamodel
            for (int i = 0; i < tree.PathCount; i++)
            {
                var key = tree.Paths[i];
                // Null entries are kept in the array and only skipped, so they still count as
                // positions: a twig a, null, b gives a index 0 and b index 2.
                var pears = tree.Twigs[i].ToPearArray(ToArrayMethod.Always);
                for (int j = 0; j < pears.Length; j++)
                {
                    if (pears[j] is null) continue;

                    MetaData meta = MetaData.Empty.Add(StandardNames.Data.Index, j);
                    // The new index entry is merged into the item's existing meta data with
                    // MergeBehaviour.Keep rather than replacing that meta data outright.
                    meta = MetaData.Merge(MergeBehaviour.Keep, meta, pears[j].Meta);
                    pears[j] = Pear.WithMeta(pears[j], meta);
                }
                twigs[i] = Garden.ITwigFromPears(pears);
            }

            // Twigs were filled in path order, so the original Paths line up with the new twigs
            // one to one.
            tree = Garden.ITreeFromITwigs(tree.Paths, twigs);
            access.SetTree(0, tree);
        }
    }
}
