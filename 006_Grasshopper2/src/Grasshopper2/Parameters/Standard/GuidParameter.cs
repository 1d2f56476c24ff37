/*
 * Defines a parameter that holds 128-bit identifiers. Its pick commands let the user select Rhino
 * objects and store their object ids rather than their geometry. Both pick methods use the same
 * object type filter and first ask the editor to begin a Rhino getter. They return null when that
 * fails or when the selection does not succeed. A migrator maps the listed Grasshopper1Id to a
 * new, default identifier parameter.
 */
using Eto.Drawing;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Doc.Migration;
using Grasshopper2.Eto.Drawing;
using Grasshopper2.Extensions;
using Grasshopper2.Interop;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;
using Rhino.DocObjects;
using Rhino.Input;
using System;

namespace Grasshopper2.Parameters.Standard {

  [IoId("00000000-8f28-4085-b1c0-9458f0b7f6de")]
  [Author("JohnS")]
  public class GuidParameter : Parameter<Guid> {
    public GuidParameter()
    : base(
        new Nomen(
          "Identifier",
          "Unique Identifier. A 128-bit ID code typically used to identify elements in unordered collections, e.g. objects in the Rhino document.",
          "Params",
          "Data",
          1,
          Rank.Obscure))
    {
    }

    public GuidParameter(Nomen nomen, Access access = Access.Tree) : base(nomen, access) {
    }

    public GuidParameter(string name, string userName, string info, Access access = Access.Tree)
    : base(name, userName, info, access) {
    }

    public GuidParameter(IReader reader) : base(reader) {
    }

    protected override IPear? PickOneItem() {
      const ObjectType filter
        = ObjectType.Point | ObjectType.PointSet | ObjectType.Curve | ObjectType.Surface | ObjectType.Brep
        | ObjectType.Mesh | ObjectType.Light | ObjectType.InstanceReference | ObjectType.TextDot
        | ObjectType.Hatch | ObjectType.SubD | ObjectType.ClipPlane | ObjectType.Extrusion;
      // If the editor cannot start a Rhino getter, no prompt is shown and null is returned.
      if (!Editor.BeginRhinoGetter(null)) { return null; }

      // Only a Success result yields an item; a cancelled or failed pick falls through to null.
      if (RhinoGet.GetOneObject("Object whose ID to import.", false, filter, out var @ref)
       == Rhino.Commands.Result.Success) {
        return Garden.Pear(@ref.ObjectId);
      }

      return null;
    }

    protected override ITree? PickManyItems() {
      const ObjectType filter
        = ObjectType.Point | ObjectType.PointSet | ObjectType.Curve | ObjectType.Surface | ObjectType.Brep
        | ObjectType.Mesh | ObjectType.Light | ObjectType.InstanceReference | ObjectType.TextDot
        | ObjectType.Hatch | ObjectType.SubD | ObjectType.ClipPlane | ObjectType.Extrusion;
      if (!Editor.BeginRhinoGetter(null)) { return null; }

      if (RhinoGet.GetMultipleObjects("Objects whose ID to import.", false, filter, out var refs)
       == Rhino.Commands.Result.Success) {
        // Each selected object reference becomes one item holding its ObjectId, and all of them
        // are collected into a single tree.
        return Garden.TreeFromPears(refs.Convert(or => Garden.Pear(or.ObjectId)));
      }

      return null;
    }

    protected override IIcon IconInternal
      => StandardIcons.Parameters.Guid;
  }

  public sealed class GuidParameterMigrator : IMigrateParameter {
    Guid IMigrateBase.Grasshopper1Id
      => new("faf6e3bb-4c84-4cbf-bd88-6d6a0db5667a");

    /// <summary>
    /// The wrapper is ignored, so nothing from the old object carries over; only a default
    /// parameter is produced.
    /// </summary>
    IDocumentObject IMigrateParameter.Migrate(IGH_Param wrapper)
      => new GuidParameter();
  }
}
