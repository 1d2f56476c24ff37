/*
 * Outputs the paths of the input tree as a flat list, along with a second list of the same paths
 * simplified with leading alignment. The default example tree has three two-item branches at paths
 * {0}, {1} and {3}, so the first output is those three paths.
 */
using Grasshopper2;
using GrasshopperIO;
using Grasshopper2.Components;
using Grasshopper2.UI;
using Grasshopper2.Data;
using Grasshopper2.Parameters;

namespace DataComponents.List
{
    [IoId("00000000-5ac8-4305-a423-9a553dd07d15")]
    [Author("ObleDor")]
    public sealed class TreePaths : Component
    {
        public TreePaths() : base(new Nomen("Tree Paths", "Extract all the paths in a data tree.", "Data", "Tree", 40, Rank.Vital)) { }
        public TreePaths(IReader reader) : base(reader) { }


        protected override void AddInputs(InputAdder inputs)
        {
            // Tree example
            var paths = new Paths(new Path[]
            {
                new Path(0),
                new Path(1),
                new Path(3),
            });
            var twigs = new Twig<string>[]
            {
                Garden.TwigFromValues("Apricot", "Banana"),
                Garden.TwigFromValues("Cherry", "Dewberry"),
                Garden.TwigFromValues("Eggplant", "Pear"),
            };
            // The example tree goes to the input through Set, so the component shows output before
            // the user connects anything.
            var exampleTree = Garden.TreeFromTwigs(paths, twigs);

            // Input
            inputs.AddGeneric("Tree", "Tr", "Tree whose paths to extract.").Set(exampleTree);
        }
        protected override void AddOutputs(OutputAdder outputs)
        {
            outputs.AddPath("Paths", "Ps", "All the paths in the tree.", Access.Twig);
            outputs.AddPath("Simplified Paths", "Ss", "All the paths, but in simplified form.", Access.Twig);
        }


        protected override void Process(IDataAccess access)
        {
            access.GetITree(0, out var tr);

            // The collection expressions spread each path sequence into a twig in order, one path
            // per item.
            access.SetTwig(0, [.. tr.Paths]);
            access.SetTwig(1, [.. tr.Paths.Simplify(PathAlignment.Leading)]);
        }
    }
}
