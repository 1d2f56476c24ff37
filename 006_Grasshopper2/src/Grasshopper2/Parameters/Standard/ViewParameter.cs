/*
 * Parameter holding trees of ViewportInfo values that can be displayed. Drawing is delegated to
 * the type assistant registered for ViewportInfo, which is called once for each non-null item.
 */
using System.Threading;

using Rhino;
using Rhino.DocObjects;

using GrasshopperIO;

using Grasshopper2.Doc;
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.UI;
using Grasshopper2.Types.Assistant;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Parameters.Standard
{
  [IoId("00000000-4F3C-4435-AEAD-C6842A1FB64A"), Author("ObleDor")]
  public class ViewParameter : BakeAwareParameter<ViewportInfo>
  {
    public ViewParameter() : base(new Nomen("View", "View Projection. A camera and target pairing with projection properties.", "Params", "Geometric", 1, Rank.Hidden, null), Access.Tree)
    {
    }

    public ViewParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access)
    {
    }

    public ViewParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access)
    {
    }

    public ViewParameter(IReader reader) : base(reader)
    {
    }

    protected override IIcon IconInternal => StandardIcons.Parameters.View;

    public override bool DisplayCapable => true;

    protected override void CreateDisplayFromTree(Tree<ViewportInfo> tree, DisplayBag bag, CancellationToken token)
    {
      var assistant = TypeAssistantServer.Find<ViewportInfo>();

      // Cancellation is checked before each item, so a long draw can stop between viewports; null
      // items are skipped.
      foreach (var item in tree.NonNullPears)
      {
        token.ThrowIfCancellationRequested();
        assistant.Draw(item, bag);
      }
    }
  }
}
