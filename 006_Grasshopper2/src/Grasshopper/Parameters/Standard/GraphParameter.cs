/*
 * Provides a tree-access parameter for connectivity graphs; it is bake-aware through its base
 * class and always reports itself as previewable.
 */
using System.Threading;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Preview;
using Grasshopper.Types.Graphs;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Parameters.Standard
{
    [IoId("00000000-9941-4e55-b77b-5f4afb1d260d")]
    public class GraphParameter : BakeAwareParameter<Graph>
    {
        public GraphParameter()
          : base(new Nomen("Graph", "Edge Graph. A collection of nodes and edges forming a connectivity graph.", "Params", "Geometric", 5, Rank.Obscure), Grasshopper.Parameters.Access.Tree)
        {
        }

        public GraphParameter(Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
          : base(nomen, access)
        {
        }

        public GraphParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
          : base(name, userName, info, access)
        {
        }

        public GraphParameter(IReader reader)
          : base(reader)
        {
        }

        protected override IIcon IconInternal
        {
            get
            {
                return StandardIcons.Parameters.Graph();
            }
        }

        /// <summary>
        /// Returning true unconditionally means preview is offered even when the tree holds no
        /// graphs.
        /// </summary>
        public override bool PreviewCapable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Hands every pear, empty ones included, to bag.AddGraphs in one call. The token is not
        /// consulted here, so cancellation cannot interrupt this step.
        /// </summary>
        protected override void CreatePreviewFromTree(Tree<Graph> tree, PreviewBag bag, CancellationToken token)
        {
            bag.AddGraphs(tree.AllPears);
        }
    }
}
