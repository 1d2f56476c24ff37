/*
 * Rebuilds a tree from loose items by reading each item's Data.Path string and Data.Index integer
 * back into a site and placing the item there. Input arriving as a twig contributes its non-null
 * pears, and input arriving as a tree contributes all its pears. Items are skipped with a warning
 * if their meta data lacks either key, holds a negative index, or has a path that fails to parse.
 * The rest are handed to Garden as leaves to assemble the tree.
 */
using System.Collections.Generic;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Extensions;
using Grasshopper2.UI;
using Grasshopper2.Parsing;

namespace DataComponents.Tree
{
    [Author("ObleDor")]
    [IoId("00000000-A664-4D8D-92DF-C70D16B00BCE")]
    public sealed class DecodeSites : Component
    {
        public DecodeSites() : base(new Nomen("Decode Sites", "Harvest the `Data.Path` and `Data.Index` meta data from all items and recreate the implied tree.", "Data", "Tree", 60, Rank.Normal))
        { }
        public DecodeSites(IReader reader) : base(reader)
        { }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Items", "It", "Items to decode.", Access.Tree);
            inputs[0].AccessVariability = AccessVariability.ItemsAndTwigsAndTrees;
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddGeneric("Tree", "Tr", "Decoded tree.", Access.Tree);
        }

        protected override void Process(IDataAccess access)
        {
            var leaves = new List<ILeaf>();
            IEnumerable<IPear> pears = null;
            // The input accepts items, twigs and trees, so the access level actually supplied
            // decides how the pears are read.
            var access0 = access.AccessIn(0);
            switch (access0)
            {
                case Access.Twig:
                    access.GetITwig(0, out ITwig twig);
                    pears = twig.NonNullPears;
                    break;
                case Access.Tree:
                    access.GetITree(0, out ITree tree);
                    pears = tree.AllPears;
                    break;
            }

            int index = 0;
            string path = null;
            foreach (var pear in pears)
            {
                if (pear is null)
                {
                    continue;
                }

                var meta = Pear.TryMeta(pear);
                Site site = null;
                // The path is read only after a non-negative index was found. Both out values live
                // outside the loop and are overwritten for each item.
                if (!(meta is null) && meta.Get<int>(StandardNames.Data.Index, out index) && index >= 0 && meta.Get<string>(StandardNames.Data.Path, out path))
                {
                    // Path strings are expected in the text form produced by Path.ToString, which
                    // is how EncodeSites stores them.
                    var pathResult = Path.TryParse(path);
                    if (pathResult.Success)
                    {
                        site = new Site(pathResult.Value, index);
                    }
                }
                if (site is null)
                {
                    access.AddWarning("Missing site encoding.", $"Values in the '{access.NameIn(0)}' input without valid site meta data will be skipped.");
                    continue;
                }

                // The original pear, meta data included, is placed at the decoded site; the path
                // and index entries stay in its meta data.
                leaves.Add(new Leaf(pear, site));
            }

            var result = Garden.ITreeFromILeaves(leaves);
            access.SetTree(0, result);
        }
    }
}
