using System;
using Grasshopper2.Doc;
using Grasshopper2.UI;
using Grasshopper2.Undo;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that records a change to the <see cref="Nomen.Info"/> of an object.
  /// </summary>
  [IoId("00000000-03fb-4075-8c36-86984efca68d"), UiName("Object Info")]
  public sealed class NomenInfoAction : ObjectAction
  {
    /// <summary>
    /// Create a new <see cref="NomenInfoAction"/> from the <see cref="Nomen.Info"/>.
    /// </summary>
    /// <param name="obj">
    /// Object that is being edited through the user interface.
    /// </param>
    public NomenInfoAction(IDocumentObject obj)
      : base(obj.InstanceId, Effects.ExpireLayout)
    {
      // Captured before the edit; this instance starts out holding the undo state.
      Info = obj.Nomen.Info;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public NomenInfoAction(IReader reader)
      : base(reader)
    {
      Info = reader.String("Info");
    }

    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.String("Info", Info);
    }


    /// <summary>
    /// Previous/next info on this object.
    /// Can be null if no info was configured.
    /// </summary>
    public string Info { get; private set; }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      var previous = obj.Nomen.Info;
      // The current name is passed back unchanged so only the info is altered.
      obj.ModifyNameAndInfo(obj.Nomen.Name, Info);
      // Keeps the replaced info so the next call, undo or redo, swaps it back.
      Info = previous;
    }


    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      // Redo repeats the swap, since Info alternates between old and new.
      PerformUndoInternal(doc, obj);
    }


    /// <summary>
    /// Determine whether another action extends this action.
    /// </summary>
    /// <param name="action">Action that is being added to the undo register.</param>
    /// <returns>True if this action can disregard the arriving action.</returns>
    public override bool Extends(Action action)
    {
      // Later info edits on the same object merge into this action, keeping only the first
      // captured info.
      return action is NomenInfoAction act
        && Id == act.Id;
    }
  }
}
