/*
 * Maps a whole data tree to a tree of booleans with the same paths, one boolean per item marking
 * whether it is null. Each twig is converted separately, and the results are reassembled with the
 * input paths in the same order.
 */
using Grasshopper2;
using Grasshopper2.Components;
using Grasshopper2.Data;
using Grasshopper2.Data.Meta;
using Grasshopper2.Parameters;
using Grasshopper2.Parameters.Standard;
using Grasshopper2.UI;
using GrasshopperIO;

namespace MetaComponents.Inspect
{
    /// <summary>
    /// Inspect nullness.
    /// </summary>
    [IoId("00000000-eba6-4188-af00-967ec7dc04a9")]
    [Author("JDoe")]
    public sealed class InspectNullness : Component
    {
        /// <summary>Deserializing constructor.</summary>
        public InspectNullness(IReader reader)
            : base(reader)
        {
        }

        /// <summary>Promoting constructor.</summary>
        public InspectNullness()
            : base(new Nomen("Inspect Nullness", "Determine whether items in a data tree have values or are nulls.", "Data", "Metric", 1, Rank.Obscure))
        {
        }

        protected override void AddInputs(InputAdder inputs)
        {
            inputs.AddGeneric("Data", "Dt", "Data to inspect.", Access.Tree, Requirement.MustExist);
        }

        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddBoolean("Nulls", "Ø", "Specifies whether the given values are null.", Access.Tree);
        }

        protected override void Process(IDataAccess access)
        {
            // Inputs

            access.GetITree(0, out var tree);

            // Processing

            Twig<bool>[] twigs = new Twig<bool>[tree.PathCount];

            // The result array is indexed like tree.Paths, so output twig p ends up on input path
            // p.
            for (int p = 0; p < tree.PathCount; p++)
            {
                var twig = tree.Twigs[p];
                // Empty twigs yield empty boolean twigs, so their path is kept in the output
                // rather than dropped.
                if (twig.LeafCount is 0)
                {
                    twigs[p] = Garden.TwigEmpty<bool>();
                    continue;
                }

                // One boolean per leaf, in leaf order, becomes the twig for this path.
                var arr = twig.ToNullArray(ToArrayMethod.Always);
                twigs[p] = Garden.TwigFromList(arr);
            }

            // Output

            access.SetTree(0, Garden.TreeFromTwigs(tree.Paths, twigs));
        }
    }
}
