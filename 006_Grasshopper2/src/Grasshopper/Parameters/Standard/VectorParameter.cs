/*
 * Vector parameter that can bake, previews its values as vectors, and can optionally unitise every
 * output vector. When NormaliseValues is on, ProcessResult rewrites each item of the result tree
 * to unit length and ModeIcons adds a Normalise icon. An upgrader maps the older parameter id onto
 * a new instance.
 */
using System;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.Doc;
using Grasshopper.Extensions;
using Grasshopper.UI;
using Grasshopper.UI.Icon;
using Grasshopper.UI.Skinning;

using Icon = Grasshopper.UI.Icon;
using Threading = System.Threading;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-C5EA-463A-858D-80BB00893BAE")]
  public class VectorParameter : BakeAwareParameter<Vector3d>
  {
    public VectorParameter()
     : base(
      new Nomen("Vector", "Vector. A direction and a magnitude aligned with the world Cartesian axes in three-dimensional space.",
        "Params",
        "Geometric",
        0,
        Rank.Vital))
    { }

    public VectorParameter(
      Nomen nomen,
      Access access = Access.Tree)
     : base(nomen, access)
    { }

    public VectorParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access)
    { }

    #region Storage
    public VectorParameter(IReader reader)
    : base(reader) { }
    #endregion

    #region Icon
    protected override IIcon IconInternal => StandardIcons.Parameters.Vector();
    #endregion

    #region Compute
    public override bool PreviewCapable => true;
    protected override void CreatePreviewFromTree(Tree<Vector3d> tree, Preview.PreviewBag bag, Threading.CancellationToken token)
    {
      bag.AddVectors(tree.AllPears);
    }
    #endregion

    #region Models
    public bool NormaliseValues { get; set; }
    #endregion

    public override ModeIcon[] ModeIcons
    {
      get
      {
        var basics = base.ModeIcons;
        if (!NormaliseValues)
          return basics;

        var normalise = new ModeIcon(StandardIcons.ModifierNormalise(), "Normalise", "Vector values are normalised.");
        // A null or empty base list is replaced by a single-element array. Otherwise the Normalise
        // icon is placed after the base icons.
        if (basics.IsNullOrEmpty())
          return new[] { normalise };
        else
          return basics.Insert(basics.Length, normalise);
      }
    }

    protected override SolutionData ProcessResult(Solution solution, SolutionData intermediateResult)
    {
      // Only vector trees are rewritten; a result holding any other tree passes through unchanged.
      if (NormaliseValues)
        if (intermediateResult.Tree() is not Tree<Vector3d> tree)
        { /* nothing to do */ }
        else
        {
          // Vector3d is a value type, so the lambda unitises its own copy and returns it; (3, 4,
          // 0) becomes (0.6, 0.8, 0). The solution's cancellation token is passed along to the
          // rewrite.
          tree = tree.ModifyItems(default, _ => true, v => { v.Unitize(); return v; }, default, solution.Token);
          intermediateResult.SetTree(tree);
        }

      return intermediateResult;
    }
  }

  public sealed class VectorParameterUpgrader : Doc.IUpgradeGh1Parameter
  {
    Guid Doc.IUpgradeGh1Parameter.Grasshopper1Id => new Guid("16ef3e75-e315-4899-b531-d3166b42dac9");

    Doc.IDocumentObject
      Doc.IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      // The wrapper is not read, so NormaliseValues starts false.
      return new VectorParameter();
    }
  }
}
