using System;
using Grasshopper2.Doc;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Base for actions on a single document object, found again by its runtime id on every prepare,
  /// undo and redo.
  /// </summary>
  public abstract class ObjectAction : Action
  {
    /// <summary>
    /// Create a new action that performs a change on an <see cref="IDocumentObject"/>.
    /// </summary>
    /// <param name="instanceId">Runtime identifier of the object that is being changed.</param>
    /// <param name="response">Side-effects caused by the change.</param>
    protected ObjectAction(Guid instanceId, Effects response)
      : base(response)
    {
      Id = instanceId;
    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    protected ObjectAction(IReader reader)
      : base(reader)
    {
      // Id must be read in the same order and key that Store writes it.
      Id = reader.Guid128("Id");
    }


    /// <summary>
    /// Serialize this action to a stream.
    /// </summary>
    /// <param name="writer">A writer that can serialize this action.</param>
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Guid128("Id", Id);
    }


    /// <summary>
    /// Runtime identifier of the object that is being changed.
    /// </summary>
    public Guid Id { get; }


    /// <summary>
    /// Reproduces the side effects named in Response after every undo or redo, so subclasses only
    /// change state.
    /// </summary>
    private void AutoResponse(IDocumentObject obj)
    {
      // Emulate response
      if (Response.HasFlag(Effects.ExpireSolution))
        obj.Expire();

      if (Response.HasFlag(Effects.ExpireLayout))
      {
        obj.OnLayoutChanged();

        // Attributes may be null, in which case only the layout-changed notification is raised.
        var attr = obj.Attributes;
        attr?.InvalidateLayout();
      }

      if (Response.HasFlag(Effects.ExpireDisplay))
        obj.OnDisplayChanged();
    }


    /// <summary>
    /// Override this method to query the current state of the document,
    /// relative to this action.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected sealed override void PrepareUndoInternal(Document doc)
    {
      var obj = doc.Objects.Find(Id);

      // The object may have been deleted since the action was recorded; undo cannot proceed
      // without it.
      if (obj == null)
        throw UndoException.MissingObject;

      PrepareUndoInternal(doc, obj);
    }

    /// <summary>
    /// Override this method to query the current state of the document,
    /// relative to this action.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected virtual void PrepareUndoInternal(Document doc, IDocumentObject obj)
    { }


    /// <summary>
    /// Modifies the document to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected sealed override void PerformUndoInternal(Document doc)
    {
      var obj = doc.Objects.Find(Id);

      if (obj == null)
        throw UndoException.MissingObject;

      PerformUndoInternal(doc, obj);

      // Side effects run only after the subclass change succeeded; an exception above skips them.
      AutoResponse(obj);
    }

    /// <summary>
    /// Modifies the document to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected abstract void PerformUndoInternal(Document doc, IDocumentObject obj);
    

    /// <summary>
    /// Override this method to query the current state of the document,
    /// relative to this action.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected sealed override void PrepareRedoInternal(Document doc)
    {
      var obj = doc.Objects.Find(Id);
      if (obj == null)
        throw UndoException.MissingObject;

      PrepareRedoInternal(doc, obj);
    }

    /// <summary>
    /// Override this method to query the current state of the document,
    /// relative to this action.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected virtual void PrepareRedoInternal(Document doc, IDocumentObject obj)
    { }


    /// <summary>
    /// Modifies the document to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected sealed override void PerformRedoInternal(Document doc)
    {
      var obj = doc.Objects.Find(Id);

      if (obj == null)
        throw UndoException.MissingObject;

      PerformRedoInternal(doc, obj);

      // Same response as undo, since both directions change the same state.
      AutoResponse(obj);
    }

    /// <summary>
    /// Modifies the document to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected abstract void PerformRedoInternal(Document doc, IDocumentObject obj);
  }
}
