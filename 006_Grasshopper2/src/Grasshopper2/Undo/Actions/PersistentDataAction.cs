using System;
using Grasshopper2.Data;
using Grasshopper2.Doc;
using Grasshopper2.Parameters;
using Grasshopper2.UI;
using GrasshopperIO;
using Rhino;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Action that keeps track of persistent data changes for parameters and callers.
  /// </summary>
  [IoId("00000000-3d0b-46ce-9370-059e4f011f28"), UiName("Parameter Data")]
  public sealed class PersistentDataAction : ObjectAction<IParameter>
  {
    /// <summary>
    /// Cache the current state of a <see cref="IParameter"/>.
    /// </summary>
    /// <param name="parameter">Parameter to cache.</param>
    /// <param name="actionIdentifier">Action identifier.</param>
    public PersistentDataAction(IParameter parameter, Guid actionIdentifier)
      : base(parameter.InstanceId, Effects.ExpireSolution)
    {
      // The action identifier groups data edits from one command, so Extends can merge them.
      Data = parameter.PersistentDataWeak;
      RuntimeId = actionIdentifier;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    public PersistentDataAction(IReader reader)
      : base(reader)
    {
      reader = reader.FindReader("Tree");
      // A missing "Tree" item means no data was stored, and undo then applies null.
      if (reader == null)
        Data = null;
      else
        Data = Garden.ReadITree(reader);

      // Reloaded actions have an empty RuntimeId, so they never merge with later actions.
      RuntimeId = Guid.Empty;
    }


    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);

      // Null data writes no "Tree" item, which the reader turns back into null.
      if (Data != null)
        Garden.WriteITree(writer.CreateWriter("Tree"), Data);
    }


    /// <summary>
    /// Persistent data.
    /// </summary>
    public ITree Data { get; private set; }
    /// <summary>
    /// Runtime identifier of the action.
    /// </summary>
    private Guid RuntimeId { get; }


    /// <summary>
    /// Modifies the object to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformUndoInternalT(Document doc, IParameter obj)
    {
      var prevPersistentData = obj.PersistentDataWeak;

      obj.PersistentDataWeak = Data;

      // References are expired only when Rhino has an active document.
      var rdoc = RhinoDoc.ActiveDoc;
      if (rdoc != null)
        obj.ExpireReferences(_ => true, rdoc, doc.References.RetainMissingReferences);

      // The replaced data is kept so redo swaps it back.
      Data = prevPersistentData;
    }

    /// <summary>
    /// Modifies the object to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected override void PerformRedoInternalT(Document doc, IParameter obj)
    {
      PerformUndoInternalT(doc, obj);
    }

    /// <summary>
    /// Determine whether another action extends this action.
    /// </summary>
    /// <param name="action">Action that is being added to the undo register.</param>
    /// <returns>True if this action can disregard the arriving action.</returns>
    public override bool Extends(Action action)
    {
      if (RuntimeId != Guid.Empty) // Unreadable actions never extend
      {
        // Merges only actions on the same parameter from the same command, keeping the first
        // captured data.
        if (action is PersistentDataAction act && Id == act.Id && RuntimeId == act.RuntimeId)
          return true;
      }

      return false;
    }
  }
}
