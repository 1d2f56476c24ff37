/*
 * Holds cages and previews them by passing each one to the type assistant registered for the Cage
 * type. If no assistant is found, nothing is drawn. No picker is offered here.
 */
using Grasshopper2.Data;
using Grasshopper2.Display;
using Grasshopper2.Doc;
using Grasshopper2.Extensions;
using Grasshopper2.UI.Canvas;
using Grasshopper2.UI.Icon;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.Types.Assistant;
using Grasshopper2.Types.Shapes;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;
using System.Threading;
using Grasshopper2.UI;

namespace Grasshopper2.Parameters.Standard
{
  /// <summary>
  /// Parameter that holds Grasshopper cage data.
  /// A cage is a squishy, deformable cage.
  /// </summary>
  [IoId("00000000-6815-4ca8-9954-c8a51f940e53")]
  [Author("ObleDor")]
  public class CageParameter : BakeAwareParameter<Cage>
  {
    #region constructors
    public CageParameter() :
      base(new Nomen("Cage", "Volumetric cage. A squishy, deformable cage with box topology.",
                     "Params", "Geometric", 4, Rank.Hidden)) { }

    public CageParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access) { }

    public CageParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access) { }

    public CageParameter(IReader reader)
      : base(reader) { }
    #endregion

    #region properties
    protected override IIcon IconInternal => StandardIcons.Parameters.Cage;
    #endregion

    #region methods
    public override bool DisplayCapable => true;

    protected override void CreateDisplayFromTree(Tree<Cage> tree, DisplayBag bag, CancellationToken token)
    {
      // The assistant is looked up once per call and then used for every cage in the tree.
      var assistant = TypeAssistantServer.FindByType(typeof(Cage));
      if (assistant is not null)
      {
        // Null items are skipped.
        foreach (var pear in tree.NonNullPears)
        {
          // Cancellation is checked before each cage, so a stopped solution ends the drawing early
          // by throwing.
          token.ThrowIfCancellationRequested();
          assistant.Draw(pear, bag);
        }
      }
    }
    #endregion
  }
}
