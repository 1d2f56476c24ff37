/*
 * Stamps every non-null item in a tree with two meta data entries, then rebuilds the tree on the
 * original paths. Data.Path holds the string form of the item's twig path, and Data.Index holds
 * its position in that twig. DecodeSites reverses this by parsing both entries back into sites.
 */
using System;
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace DataComponents.Tree
{
    [Author("ObleDor")]
    [IoId("00000000-F4F6-4492-81E4-83894BC25E6C")]
    public sealed class EncodeSites : Component
    {
        public EncodeSites() : base(new Nomen("Encode Sites", "Assign `Data.Path` and `Data.Index` meta data to all items in a tree based on their current position.", "Data", "Tree", 60, Rank.Normal))
        { }
        public EncodeSites(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tree", "Tr", "Tree to encode.", Access.Tree);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Tree", "Tr", "Tree with site-encoded items.", Access.Tree);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITree(0, out ITree tree);
            var twigs = new ITwig[tree.PathCount];

            // really, the assumption of twigs having names is baked into the datamodel
            for (int i = 0; i < tree.PathCount; i++)
            {
                var key = tree.Paths[i];
                // Nulls stay in place and only get skipped, so positions count them: a twig a,
                // null, b encodes a at 0 and b at 2.
                var pears = tree.Twigs[i].ToPearArray(ToArrayMethod.Always);
                for (int j = 0; j < pears.Length; j++)
                {
                    if (pears[j] is null) continue;

                    // The path is stored as text; DecodeSites turns it back into a Path with
                    // Path.TryParse, so the two must agree on the format.
                    MetaData meta = MetaData.Empty.Add(StandardNames.Data.Path, key.ToString()).Add(StandardNames.Data.Index, j);
                    // The new entries are merged into the item's existing meta data with
                    // MergeBehaviour.Keep instead of replacing it.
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
