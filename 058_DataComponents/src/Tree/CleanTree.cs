/*
 * Filters every twig of an input tree: it can drop null leaves, drop leaves that their registered
 * type assistant rejects, and drop twigs left with no leaves. It then rebuilds the tree from the
 * surviving paths and twigs. Process reads the tree and three flags, and returns the input
 * unchanged with zero counts when there is nothing to do. Otherwise it walks the twigs in path
 * order, applying each enabled leaf filter before the emptiness check. It also reports how many
 * twigs were dropped and how many leaves were removed from the twigs that were kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;
using Grasshopper2.UI;

namespace DataComponents.Tree
{
    /// <summary>
    /// Cleans a tree by...
    /// * Removing null values from all twigs
    /// * Removing invalid values from all twigs
    /// * Omitting twigs with no leaves.
    /// </summary>
    [Author("ObleDor")]
    [IoId("00000000-0309-4C2C-814A-0CA512701D35")]
    public sealed class CleanTree : Component
    {
        /// <summary>
        /// Constructor for a newly placed component; the IReader overload below passes a reader
        /// straight to the base class instead.
        /// </summary>
        public CleanTree() : base(new Nomen("Clean Tree", "Clean a data tree by nulls, invalid items and empty twigs.", "Data", "Tree", 10, Rank.Normal))
        { }
        public CleanTree(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            // Defaults to an empty tree, which Process passes straight back out through its
            // zero-path short circuit.
            inputs.AddGeneric("Tree", "Tr", "Tree to clean.",
              Access.Tree, Requirement.MustExist).Set(Garden.ITreeEmpty());
            inputs.AddBoolean("Remove Nulls", "Nn", "If true, null values are removed from all twigs.",
              Access.Item, Requirement.MustExist).Set(true);
            inputs.AddBoolean("Remove Invalids", "Xx", "If true, invalid values are removed from all twigs.",
              Access.Item, Requirement.MustExist).Set(true);
            inputs.AddBoolean("Remove Empty", "Oo", "If true, twigs with no leaves are removed.",
              Access.Item, Requirement.MustExist).Set(true);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Tree", "Tr", "Cleaned tree.", Access.Tree);
            // Counts only twigs dropped for being empty; see the loop for how this interacts with
            // the item count.
            outputs.AddInteger("Twig Difference", "Dt", "Number of twigs that were removed.",
              Access.Item);
            outputs.AddInteger("Item Difference", "Di", "Number of items and nulls that were removed.",
              Access.Item);
        }

        protected override void Process(IDataAccess access)
        {
            access.GetITree(0, out ITree tree);
            access.GetItem<bool>(1, out bool removeNulls);
            access.GetItem<bool>(2, out bool removeInvalid);
            access.GetItem<bool>(3, out bool removeEmpty);

            // short circuit
            if (tree.Paths.Count == 0)
            {
                // An empty tree has nothing to clean, so it is echoed with both differences set to
                // zero.
                access.SetTree(0, tree);
                access.SetItem(1, 0);
                access.SetItem(2, 0);
                return;
            }
            // With every filter off the output would equal the input, so the loop is skipped.
            if (!removeNulls && !removeInvalid && !removeEmpty)
            {
                access.SetTree(0, tree);
                access.SetItem(1, 0);
                access.SetItem(2, 0);
                return;
            }

            // Kept paths and twigs are collected in parallel lists so that path i always matches
            // twig i when the tree is rebuilt. Capacity is the input path count, the most that can
            // survive.
            var paths = new List<Path>(tree.PathCount);
            var twigs = new List<ITwig>(tree.PathCount);
            int itemDif = 0;
            int twigDif = 0;
            for (int i = 0; i < tree.PathCount; i++)
            {
                var twig = tree.Twigs[i];
                // The leaf count is taken before any filtering so the number removed from this
                // twig can be derived afterwards.
                var lcount = twig.LeafCount;
                if (removeNulls)
                {
                    twig = twig.RemoveNulls();
                }
                if (removeInvalid)
                {
                    // Leaves for which the delegate returns false are removed. A null pear, or a
                    // type with no registered assistant, returns true and is kept. Every other
                    // leaf is kept only if its assistant's Test accepts the item.
                    twig = twig.RemoveAll(delegate (IPear pear)
                    {
                        // pears should always have meta data and an item, but let's be safe
                        if (pear is null) return true;

                        var assistant = Grasshopper2.Types.Assistant.TypeAssistantServer.FindByType(pear.Type);
                        if (assistant is null)
                        {
                            access.AddWarning("Unknown Type", "The tree contains unregistered types which cannot be validated. They are assumed to all be valid.");
                            return true;
                        }
                        return assistant.Test(pear.Item);
                    }, RemovalMethod.RemoveWhenFalse, access.Solution.Token);
                }
                // Twigs that are empty after filtering, including ones already empty on input, are
                // dropped before their removed leaves are counted. So a twig of 3 nulls with all
                // flags on adds 1 to twigDif and 0 to itemDif.
                if (removeEmpty && twig.LeafCount == 0)
                {
                    twigDif++;
                    continue;
                }
                var newLCount = twig.LeafCount;

                // This is the old count minus the new, so it is zero or positive: a twig of 5
                // leaves that loses 2 nulls adds 2.
                itemDif += (lcount - newLCount);
                // The path is taken from the original tree by the same index, so each kept twig
                // keeps its original path.
                paths.Add(tree.Paths[i]);
                twigs.Add(twig);
            }

            // Paths is built from the kept list only, so removed twigs leave no path behind and
            // the remaining paths keep their order.
            access.SetTree(0, Garden.ITreeFromITwigs(new Paths(paths), twigs));
            access.SetItem(1, twigDif);
            access.SetItem(2, itemDif);
        }

    }
}
