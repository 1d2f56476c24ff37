using GrasshopperIO;

namespace Grasshopper2.Parameters.Standard;

using Data;
using Display;
using Pickers;
using UI;
using UI.Icon;

/// <summary>
/// Parameter holding meshes, with picking, preview and an option to hide mesh edges in the display.
/// </summary>
[IoId("00000000-04ad-4cdb-ad3c-3f8963964fa0")]
[Author("MiriamK")]
public class MeshParameter : BakeAwareParameter<Mesh>
{
  private bool _drawEdges = true;

  public MeshParameter()
    : base(new Nomen("Mesh",
      info: "Mesh. A type of surface geometry consisting of a discrete patchwork of polygonal facets.",
      chapter: "Params", section: "Geometric", slot: 5, rank: Rank.Normal))
  { }

  public MeshParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

  public MeshParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) { }

  public MeshParameter(IReader reader) : base(reader)
  {
    // Files without the key default to drawing edges, matching Store, which writes the key only
    // when edges are off.
    if (reader.HasItem("DrawMeshEdges"))
      DrawMeshEdges = reader.Boolean("DrawMeshEdges");
    else
      DrawMeshEdges = true;
  }

  public override void Store(IWriter writer)
  {
    base.Store(writer);
    // Only the non-default value is stored, keeping files small and older files compatible.
    if (!DrawMeshEdges)
      writer.Boolean("DrawMeshEdges", DrawMeshEdges);
  }

  protected override IIcon IconInternal => StandardIcons.Parameters.Mesh;

  /// <summary>
  /// Gets or sets a value indicating whether mesh edges ought to be drawn or not.
  /// Display is only supported in preview and a Rhino viewport, but not on canvas.
  /// </summary>
  public bool DrawMeshEdges
  {
    get => _drawEdges;
    set => _drawEdges = value;
  }

  /// <summary>
  /// Pick one or more meshes.
  /// </summary>
  /// <returns>
  /// A collection of all the picked meshes on success;
  /// or <c>null</c> in case of invalid input or
  /// user initiated cancellation.
  /// </returns>
  /// <param name="allowMultiple">
  /// An option to allow multiple separate picked meshes.
  /// </param>
  /// <param name="prompt">
  /// An optional prompt to distinguish this pick operation. The prompt tends to
  /// stay visible while the command-line has direct focus, so use with care.
  /// </param>
  public static Tree<Mesh> PickMeshes(bool allowMultiple, string prompt = null)
  {
    // A nested get is refused while Rhino is already inside a getter on the active document.
    if (Rhino.Input.RhinoGet.InGet(Rhino.RhinoDoc.ActiveDoc))
      return null;

    using var picker = new MeshPicker(allowMultiple);
    if (string.IsNullOrWhiteSpace(prompt) is false)
      picker.Prompt = prompt;

    bool outcome = picker.Get();
    return outcome ? picker.ToTree() : null;
  }

  protected override IPear PickOneItem()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    var pear = PickMeshes(false);
    // Anything other than exactly one picked mesh counts as a failed single pick.
    return pear is not null && pear.LeafCount == 1 ? pear.Pears[0] : null;
  }

  protected override ITree PickManyItems()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    return PickMeshes(true);
  }

  public override bool DisplayCapable => true;

  protected override void CreateDisplayFromTree(Tree<Mesh> tree, DisplayBag bag, CancellationToken token)
    => bag.AddMeshes(tree.AllPears, DrawMeshEdges);
}
