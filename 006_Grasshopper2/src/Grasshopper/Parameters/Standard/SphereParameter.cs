/*
 * A document parameter that holds trees of spheres. It can pick one sphere in Rhino, pick many in
 * a loop, or pick related spheres, and it previews every stored sphere. When picking many, each
 * accepted sphere stays on screen in a temporary display until a pick does not succeed, and the
 * collected spheres are then returned as one tree.
 */
using System.Collections.Generic;
using System.Threading;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.Interop;
using Grasshopper.Parameters.Pickers;
using Grasshopper.Preview;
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
  /// <summary>
  ///   Grasshopper sphere parameter.
  /// </summary>
  [IoId("00000000-e73f-493f-92fc-121a187d83fb")]
  public class SphereParameter : BakeAwareParameter<Sphere>
  {
    /// <summary>
    ///   Initialises an empty param instance.
    /// </summary>
    public SphereParameter()
      : base
      (
        new Nomen
        (
          "Sphere", "Sphere. An oriented spherical surface in three-dimensional space.",
          "Params", "Geometric",
          4,
          Rank.Obscure
        ),
        Access.Tree
      )
    {
    }

    /// <summary>
    ///   Initialises an empty param instance.
    /// </summary>
    public SphereParameter(Nomen nomen, Access access = Access.Tree)
      : base(nomen, access)
    {
    }

    /// <summary>Initialises a new instance of the <see cref="SphereParameter" /> class.</summary>
    public SphereParameter(string name, string userName, string info, Access access = Access.Tree)
      : base(name, userName, info, access)
    {
    }

    /// <summary>
    /// Constructor used when reading from an IReader; it adds no state beyond what the base
    /// constructor reads.
    /// </summary>
    public SphereParameter(IReader reader)
      : base(reader)
    {
    }

    protected override IIcon IconInternal => StandardIcons.Parameters.Sphere();

    protected override IPear PickOneItem()
    {
      // Any result other than Success, such as a cancel, gives null instead of a pear.
      return StandardPickers.GetSphere(out var sphere) == Result.Success ? Garden.Pear(sphere) : null;
    }

    protected override ITree PickManyItems()
    {
      // Returns null without prompting if a Rhino get operation is already in progress.
      if (RhinoGet.InGet(RhinoDoc.ActiveDoc))
        return null;

      // The custom display shows each accepted sphere while later ones are picked, and it is
      // disposed when the block ends.
      using (var disp = new CustomDisplay(true))
      {
        var spheres = new List<Sphere>();
        // Ends on the first result that is not Success, so cancelling stops the loop but keeps the
        // spheres already picked.
        while (true)
        {
          var rc = StandardPickers.GetSphere(out var sphere);
          if (rc == Result.Success)
          {
            spheres.Add(sphere);
            disp.AddSphere(sphere);
            continue;
          }

          break;
        }

        // Zero successful picks give null rather than an empty tree.
        return spheres.Count > 0 ? Garden.TreeFromList(spheres) : null;
      }
    }

    protected override ITree PickRelatedItems()
    {
      // The related spheres picker fills the list in one call, and the whole list becomes a single
      // tree.
      return StandardPickers.GetRelatedSpheres(out var spheres) == Result.Success ? Garden.TreeFromList(spheres) : null;
    }

    protected override Nomen PickRelatedItemsNomen =>
      new Nomen
      (
        "Set Related",
        "Replace all persistent data with a collection of related spheres."
      );

    public override bool PreviewCapable => true;

    protected override void CreatePreviewFromTree
    (
      Tree<Sphere> tree,
      PreviewBag bag,
      CancellationToken token
    )
    {
      // Every pear in the tree goes into the preview bag, whatever its branch.
      bag.AddSpheres(tree.AllPears);
    }
  }
}
