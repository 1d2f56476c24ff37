/*
 * Replaces every leaf of a tree with its own site, which is its path paired with its index in that
 * branch, and keeps the original paths and branch sizes. For example, a branch at {0} with three
 * leaves becomes Site({0}, 0), Site({0}, 1) and Site({0}, 2). The site twigs are built in the same
 * order as tree.Paths, so the output tree keeps the input's layout.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.UI;
using GrasshopperIO;
using Grasshopper2.Data;
using System.Collections.Generic;

namespace DataComponents.Tree
{
    [IoId("00000000-2709-4bbf-9a2a-22264c03cabe")]
    [Author("ObleDor")]
    public sealed class AllTreeSites : Component
    {
        public AllTreeSites() : base(new Nomen("All Tree Sites", "Harvest all the sites of a data tree.", "Data", "Tree", 50, Rank.Vital)) { }
        public AllTreeSites(IReader reader) : base(reader) { }


        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Tree", "Tr", "Tree whose sites to harvest.");
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddSite("Sites", "St", "All the sites contained within the tree, with original topology.");
        }


        protected override void Process(IDataAccess access)
        {
            // Collect
            access.GetITree(0, out var tree);


            // Alter
            var site_twigs = new List<Twig<Site>>(tree.PathCount);
            for (int i = 0; i < tree.PathCount; i++)
            {
                var path = tree.Paths[i];
                var twig = tree.Twigs[i];

                // Empty branches are kept as empty site twigs, so every input path still appears
                // in the output in the same position.
                if (twig.LeafCount == 0)
                    site_twigs.Add(Garden.TwigEmpty<Site>());
                else
                {
                    // The sites hold only the path and index, so the leaf values of the input tree
                    // are not read.
                    var site_array = new Site[twig.LeafCount];
                    for (int j = 0; j < site_array.Length; j++)
                        site_array[j] = new Site(path, j);

                    site_twigs.Add(Garden.TwigFromList(site_array));
                }
            }


            // Set
            access.SetTree(0, Garden.TreeFromTwigs(tree.Paths, site_twigs));
        }
    }
}
