using System;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.UI.Icon;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that records a modification of the <see cref="IDocumentObject.Icon"/>.
  /// </summary>
  [IoId("00000000-56bf-4d81-ac47-8b2d2e0a11c0"), UiName("Object Icon")]
  public sealed class ModifyIconAction : ObjectAction
  {
    /// <summary>
    /// Create a new <see cref="ModifyIconAction"/> from the <see cref="IDocumentObject.Icon"/>.
    /// </summary>
    /// <param name="obj">
    /// Object that is being edited through the user interface.
    /// </param>
    public ModifyIconAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireLayout)
    {
      // The icon is captured before the edit, so this instance starts out holding the undo state.
      Icon = obj.Icon;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public ModifyIconAction(IReader reader)
      : base(reader)
    {
      // A missing or non-icon storable leaves Icon null, which undo then applies as "no icon".
      var icon = reader.Storable("Icon") as IIcon;

      if (icon != null)
        Icon = icon;
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // An icon that is not storable is not written, so after a reload this action restores a null
      // icon.
      if (Icon is IStorable icon)
        writer.Storable("Icon", icon);
    }


    /// <summary>
    /// Previous/next icon on this object.
    /// Can be null if no icon was configured.
    /// </summary>
    public IIcon Icon { get; private set; }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // Undo and redo share this swap: the current icon is kept so the next call puts it back.
      var previous = obj.Icon;
      obj.ModifyIcon(Icon, true);
      Icon = previous;
    }


    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      // Redo is the same swap as undo, because the stored value alternates between old and new
      // state.
      PerformUndoInternal(doc, obj);
    }


    /// <summary>
    /// Determine whether another action extends this action.
    /// </summary>
    /// <param name="action">Action that is being added to the undo register.</param>
    /// <returns>True if this action can disregard the arriving action.</returns>
    public override bool Extends(Action action)
    {
      // Later icon edits on the same object fold into this one, so only the first captured icon is
      // kept.
      return action is ModifyIconAction act
        && Id == act.Id;
    }
  }
}
