using System;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that records a change to the <see cref="Nomen.Name"/> of an object.
  /// </summary>
  [IoId("00000000-3363-46e4-9e5a-2dee741d0205"), UiName("Object Name")]
  public sealed class NomenNameAction : ObjectAction
  {
    /// <summary>
    /// Create a new <see cref="NomenNameAction"/> from the <see cref="Nomen.Name"/>.
    /// </summary>
    /// <param name="obj">
    /// Object that is being edited through the user interface.
    /// </param>
    public NomenNameAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireLayout)
    {
      // Captured before the edit; this instance starts out holding the undo state.
      Name = obj.Nomen.Name;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public NomenNameAction(IReader reader)
      : base(reader)
    {
      Name = reader.String("Name");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String("Name", Name);
    }


    /// <summary>
    /// Previous/next name on this object.
    /// Can be null if no name was configured.
    /// </summary>
    public string Name { get; private set; }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      var previous = obj.Nomen.Name;
      // The current info is passed back unchanged so only the name is altered.
      obj.ModifyNameAndInfo(Name, obj.Nomen.Info);
      // Keeps the replaced name so the next call, undo or redo, swaps it back.
      Name = previous;
    }


    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      // Redo repeats the swap, since Name alternates between old and new.
      PerformUndoInternal(doc, obj);
    }


    /// <summary>
    /// Determine whether another action extends this action.
    /// </summary>
    /// <param name="action">Action that is being added to the undo register.</param>
    /// <returns>True if this action can disregard the arriving action.</returns>
    public override bool Extends(Action action)
    {
      // Later name edits on the same object merge into this action, keeping only the first
      // captured name.
      return action is NomenNameAction act
        && Id == act.Id;
    }
  }
}
