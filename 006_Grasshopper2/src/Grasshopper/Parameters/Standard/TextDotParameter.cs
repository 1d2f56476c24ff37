/*
 * A parameter for text dots that previews every stored dot as text and declines viewport dragging.
 * It picks a single dot by asking in Rhino for a point and then a label.
 */
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  ///   Represents a text tag.
  /// </summary>
  [IoId("00000000-6894-4be1-a74b-71758ae1c251")]
  public class TextDotParameter : BakeAwareParameter<TextDot>, IDragAware
  {
    /// <summary>
    ///   Initialises a new empty document object.
    /// </summary>
    public TextDotParameter()
      : base
      (
        new Nomen
        (
          "TextDot", "Text dot. A point in 3D space with an associated label text.",
          "Params", "Geometric",
          5,
          Rank.Obscure
        ),
        Access.Tree
      )
    {
    }

    /// <summary>
    ///   Initialises a new empty document object.
    /// </summary>
    public TextDotParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>Initialises a new instance of the <see cref="TextDotParameter" /> class.</summary>
    public TextDotParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Constructor used when reading from an IReader; it adds no state beyond what the base
    /// constructor reads.
    /// </summary>
    public TextDotParameter(IReader reader)
      : base(reader)
    {
    }

    protected override IIcon IconInternal => StandardIcons.Parameters.TextDot();

    public override bool PreviewCapable => true;

    protected override void CreatePreviewFromTree
    (
      Tree<TextDot>    tree,
      PreviewBag       bag,
      CancellationToken token
    )
    {
      // All pears go to the bag as text, whatever their branch.
      bag.AddTexts(tree.AllPears);
    }

    bool IDragAware.HitShape(DragRay ray, out DragHit hit)
    {
      // No shape is ever reported as hit, and DragShape below refuses any motion, so dots cannot
      // be moved by dragging.
      hit = default;
      return false;
    }

    bool IDragAware.DragShape(Vector3d motion, DragHit hit)
    {
      return false;
    }

    protected override IPear PickOneItem()
    {
      var result = RhinoGet.GetPoint("Pick a location for a textdot", true, out var pt);
      if (result == Rhino.Commands.Result.Success)
      {
        // The label starts empty before it is passed by reference to the string prompt.
        string text = string.Empty;
        // The label prompt runs only after a point is picked; cancelling either step returns null.
        result = RhinoGet.GetString("text dot label", false, ref text);
        if (result == Rhino.Commands.Result.Success)
          return Garden.Pear(new TextDot(text, pt));
      }
      return null;
    }
  }
}
