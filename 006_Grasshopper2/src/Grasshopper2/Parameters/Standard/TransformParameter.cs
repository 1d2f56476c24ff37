/*
 * Defines a parameter for Rhino Transform values that can be picked interactively in Rhino, one at
 * a time or as a list. Both pickers remember the last transform type the user chose under the
 * "PickType" custom value. A migrator maps the given Grasshopper 1 parameter id to a fresh
 * TransformParameter.
 */
using System;
using Grasshopper2.Data;
using Grasshopper2.Parameters.Pickers;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;

namespace Grasshopper2.Parameters.Standard;

[IoId("00000000-8171-414a-8e28-bf17a06ff534"), Author("JaneRoe")]
public class TransformParameter : Parameter<Transform>
{
  public TransformParameter() : base(new("Transform", "Linear Transformation. A line-preserving three-dimensional transformation.", "Params", "Geometric", 1, Rank.Obscure, null), Access.Tree) { }

  public TransformParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) { }

  /// <summary>Common constructor. Hides some of the more complicated signature types.</summary>
  public TransformParameter(string name, string userName, string info, Access access = Access.Tree) : base(name, userName, info, access) { }

  #region Serialisation

  public TransformParameter(IReader reader) : base(reader) { }

  #endregion

  protected override UI.Icon.IIcon IconInternal => UI.Icon.StandardIcons.Parameters.Transform;

  protected override IPear? PickOneItem()
  {
    // Returns null without prompting when BeginRhinoGetter reports false.
    if (!Editor.BeginRhinoGetter())
      return null;

    // Falls back to type 0 when nothing is stored. The picker may change the choice by ref, and
    // the choice is stored back only on success, so a cancelled pick keeps the previous type.
    var userSelection = (StandardPickers.TransformType)this.CustomValues.Get("PickType", 0);
    if (StandardPickers.GetTransform(ref userSelection, out var transform) == Result.Success)
    {
      this.CustomValues.Set("PickType", (int)userSelection);
      return Garden.Pear(transform);
    }
    return default;
  }

  protected override ITree? PickManyItems()
  {
    if (!Editor.BeginRhinoGetter())
      return null;

    var userSelection = (StandardPickers.TransformType)this.CustomValues.Get("PickType", 0);
    if (StandardPickers.GetTransforms(ref userSelection, out var transform) == Result.Success)
    {
      this.CustomValues.Set("PickType", (int)userSelection);
      // The picked list becomes a tree through TreeFromList.
      return transform.TreeFromList();
    }
    return default;
  }
}

public sealed class TransParameterMigrator : Doc.Migration.IMigrateParameter
{
  Guid Doc.Migration.IMigrateBase.Grasshopper1Id => new("28f40e48-e739-4211-91bd-f4aefa5965f8");

  /// <summary>
  /// The wrapper is not read, so the new parameter gets the default constructor's name, description
  /// and settings.
  /// </summary>
  Doc.IDocumentObject Doc.Migration.IMigrateParameter.Migrate(Interop.IGH_Param wrapper)
  {
    return new TransformParameter();
  }
}
