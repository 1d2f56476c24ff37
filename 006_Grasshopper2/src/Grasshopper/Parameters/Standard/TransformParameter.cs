/*
 * Parameter holding Rhino Transform values, with no stored settings of its own. An upgrader maps
 * the older parameter id onto a new instance.
 */
using System;
using Rhino.Geometry;
using GrasshopperIO;
using Grasshopper.Data;
using Grasshopper.UI;
using Grasshopper.UI.Skinning;

namespace Grasshopper.Parameters.Standard
{
  [IoId("00000000-8171-414a-8e28-bf17a06ff534")]
  public class TransformParameter : Parameter<Transform>
  {
    public TransformParameter()
     : base(
      new Nomen("Transform", "Linear Transformation. A line-preserving, three-dimensional transformation.",
        "Params",
        "Geometric",
        1,
        Rank.Obscure))
    { }

    public TransformParameter(
      Nomen nomen,
      Access access = Access.Tree)
     : base(nomen, access)
    { }

    public TransformParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access)
    { }

    #region Storage
    /// <summary>
    /// No fields of its own to read; the base handles all storage.
    /// </summary>
    public TransformParameter(IReader reader)
    : base(reader) { }
    #endregion

    #region Icon
    protected override UI.Icon.IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Transform();
    #endregion

  }

  /// <summary>
  /// The upgrader ignores the wrapper, so none of the old parameter's data or settings carry over.
  /// Only the id mapping links the two.
  /// </summary>
  public sealed class TransParameterUpgrader : Doc.IUpgradeGh1Parameter
  {
    Guid Doc.IUpgradeGh1Parameter.Grasshopper1Id => new Guid("28f40e48-e739-4211-91bd-f4aefa5965f8");

    Doc.IDocumentObject
      Doc.IUpgradeGh1Parameter.Upgrade(Interop.IGH_Param wrapper)
    {
      return new TransformParameter();
    }
  }
}
