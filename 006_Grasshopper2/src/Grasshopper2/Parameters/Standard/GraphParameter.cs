/*
 * Defines a parameter for graphs, built on the bake-aware base and ranked obscure in the Geometric
 * group. It declares itself display capable and draws by handing every graph in its tree to the
 * display bag in one call.
 */
using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Types;
using Grasshopper2.Types.Colour;
using Grasshopper2.Types.Graphs;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using Grasshopper2.UI.InputPanel;
using Grasshopper2.UI.Toolbar;
using Grasshopper2.Undo;
using Grasshopper2.Undo.Actions;
using GrasshopperIO;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using System.Threading;
using OpenColor = Grasshopper2.Eto.Drawing.OpenColor;

namespace Grasshopper2.Parameters.Standard {
  [IoId("00000000-9941-4e55-b77b-5f4afb1d260d")]
  [Author("JohnS")]
  public class GraphParameter : BakeAwareParameter<Graph> {
    public GraphParameter()
    : base(
        new Nomen(
          "Graph",
          "A collection of nodes connected by one-way and two-way edges.",
          "Params",
          "Geometric",
          5,
          Rank.Obscure))
    {
    }

    public GraphParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) {
    }

    public GraphParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) {
    }

    public GraphParameter(IReader reader) : base(reader) {
    }

    protected override IIcon IconInternal
      => StandardIcons.Parameters.Graph;

    public override bool DisplayCapable
      => true;

    /// <summary>
    /// The cancellation token is not consulted, so once started the whole tree is added.
    /// </summary>
    protected override void CreateDisplayFromTree(Tree<Graph> tree, DisplayBag bag, CancellationToken token) {
      bag.AddGraphs(tree.AllPears);
    }
  }
}
