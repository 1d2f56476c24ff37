/*
 * Declares a tolerance pin and a parameter for planar Region values. RelativeTolerancePin is a
 * double-valued pin with the short name rel whose type id is derived once from its own type.
 * RegionParameter picks Rhino curves through the shared static PickCurves helper and previews each
 * non-empty region, stopping early when cancelled.
 */
using System;
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.Types.Shapes;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.Input;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-353f-495f-ab6b-b4d638cb291b")]
  public sealed class RelativeTolerancePin : Pin<double>
  {
    /// <summary>
    /// Computed once from the type by IO.GetIdentifier and returned by PinTypeId, so every instance
    /// reports the same id.
    /// </summary>
    public static readonly Guid Id = IO.GetIdentifier(typeof(RelativeTolerancePin));

    public RelativeTolerancePin()
      : base(new Nomen("Relative Tolerance", "A relative tolerance override for compatible components.", "Params", "Util", 100, Rank.Obscure))
    {
      base.UserName = "rel";
    }

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public RelativeTolerancePin(IReader reader) : base(reader)
    {

    }
    public override Guid PinTypeId => Id;
  }

  [IoId("00000000-9f63-4b35-845f-50a023b2f584")]
  public class RegionParameter : BakeAwareParameter<Region>
  {
    public RegionParameter()
      : base(new Nomen("Region", "A planar region with optional holes and multiple outer boundaries.", "Params", "Geometric", 3, Rank.Obscure))
    {
    }

    public RegionParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    public RegionParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Deserialization constructor.
    /// Only call this from your Read override.
    /// </summary>
    public RegionParameter(IReader reader)
      : base(reader) { }

    protected override IIcon IconInternal => StandardIcons.Parameters.Region();

    /// <summary>
    /// Returns null when a Rhino get is already running or the picker's Get fails; a blank prompt
    /// keeps the picker's own prompt, and the picker is disposed either way.
    /// </summary>
    public static Tree<object> PickCurves(bool allowMultiple, string prompt = null, CurvePickerTypes types = CurvePickerTypes.All)
    {
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc)) return null;
      using (var picker = new CurvePicker(allowMultiple, types))
      {
        if (!string.IsNullOrWhiteSpace(prompt)) picker.Prompt = prompt;
        return picker.Get() ? picker.ToTree() : null;
      }
    }

    protected override IPear PickOneItem()
    {
      var tree = PickCurves(false);
      // A single pick succeeds only when the tree holds exactly one leaf; zero, several or a null
      // tree give null.
      return tree?.LeafCount == 1 ? tree.Pears[0] : null;
    }

    protected override ITree PickManyItems() => PickCurves(true);

    public override bool PreviewCapable => true;

    protected override void CreatePreviewFromTree(Data.Tree<Region> tree, PreviewBag bag, CancellationToken token)
    {
      foreach (Pear<Region> pear in tree.AllPears)
      {
        if (pear.IsEmpty) continue;

        // Cancellation is checked per item, so regions already added remain in the bag.
        if (token.IsCancellationRequested) break;

        Region.AddToDisplayBag(bag, pear);
      }
    }
  }
}
