using System.Linq;
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Geometry;

namespace Grasshopper.Parameters.Standard
{
  /// <summary>
  /// Represents a <see cref="Rhino.Geometry.Mesh"/> parameter.
  /// </summary>
  [IoId("00000000-04ad-4cdb-ad3c-3f8963964fa0")]
  public class MeshParameter : BakeAwareParameter<Rhino.Geometry.Mesh>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="MeshParameter"/> class.
    /// </summary>
    public MeshParameter()
      : base(new UI.Nomen("Mesh", "Mesh. A type of discrete surface geometry consisting of a patchwork of polygonal facets.", "Params", "Geometric", 5, UI.Rank.Obscure),
             Grasshopper.Parameters.Access.Tree)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MeshParameter"/> class.
    /// </summary>
    public MeshParameter(UI.Nomen nomen, Access access = Grasshopper.Parameters.Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="MeshParameter"/> class.
    /// </summary>
    public MeshParameter(string name, string userName, string info, Access access = Grasshopper.Parameters.Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// For de-serialization purposes only.
    /// </summary>
    public MeshParameter(GrasshopperIO.IReader reader)
      : base(reader)
    {
    }

    /// <inheritdoc />
    protected override UI.Icon.IIcon IconInternal
    {
      get { return UI.Icon.StandardIcons.Parameters.Mesh(); }
    }

    /// <summary>
    /// Lets the user select one or more <see cref="Mesh"/> objects in Rhino.
    /// </summary>
    /// <param name="allowMultiple">
    /// True if multiple selections should be allowed.
    /// </param>
    /// <param name="prompt">
    /// Prompt to display during selection.
    /// </param>
    /// <returns>
    /// A tree of <see cref="Mesh"/> objects on success, or null on failure.
    /// </returns>
    public static Data.Tree<Rhino.Geometry.Mesh> PickMeshes(bool allowMultiple, string prompt = null)
    {
      // Returns null while another Rhino get operation is in progress, so a second picker is never
      // started inside a running one.
      if (Rhino.Input.RhinoGet.InGet(RhinoDoc.ActiveDoc)) return null;
      using (var picker = new MeshPicker(allowMultiple))
      {
        // A blank or whitespace prompt leaves the picker's own default prompt in place.
        if (!string.IsNullOrWhiteSpace(prompt))
          picker.Prompt = prompt;

        // A cancelled or failed pick yields null rather than an empty tree, so callers can tell
        // the two apart.
        if (!picker.Get())
          return null;

        return picker.ToTree();
      }
    }

    /// <summary>
    /// Invokes the mesh picker dialog to select a single item.
    /// </summary>
    /// <returns>
    /// A single item on success or null on failure.
    /// </returns>
    protected override IPear PickOneItem()
    {
      // Multiple selection is turned off here, yet the leaf count is still checked so that
      // anything other than exactly one mesh returns null.
      var picked_meshes = PickMeshes(false);
      return picked_meshes != null && picked_meshes.LeafCount == 1 ? (IPear)picked_meshes.Pears[0] : null;
    }

    /// <summary>
    /// Invokes the mesh picker dialog to select one or more objects.
    /// </summary>
    /// <returns>
    /// A tree of items on success or null on failure.
    /// </returns>
    protected override ITree PickManyItems()
    {
      // Null from the picker passes straight through as the failure result.
      return PickMeshes(true);
    }

    /// <summary>
    /// Determines whether this parameter may generate previews.
    /// </summary>
    public override bool PreviewCapable
    {
      // Always true, so the base class will route mesh data through CreatePreviewFromTree.
      get { return true; }
    }

    /// <summary>
    /// Gathers all mesh preview data from this parameter.
    /// </summary>
    /// <param name="tree">
    /// The tree of geometry to evaluate for previewing.
    /// The tree is guaranteed to contain only <see cref="Mesh"/> objects.
    /// </param>
    /// <param name="bag">
    /// The preview bag to add meshes to.
    /// </param>
    /// <param name="token">
    /// Cancellation token which may be used by this method to gracefully cancel preview calculation.
    /// </param>
    protected override void CreatePreviewFromTree(Data.Tree<Rhino.Geometry.Mesh> tree, PreviewBag bag, CancellationToken token)
    {
      // Every leaf from every branch is added; tree structure plays no part in the preview.
      bag.AddMeshes(tree.AllPears);
    }
  }
}
