using System;
using Grasshopper2.Doc;
using GrasshopperIO;

namespace Grasshopper2.Undo.Actions
{
  /// <summary>
  /// Narrows ObjectAction to objects of type T so subclasses receive a typed object.
  /// </summary>
  public abstract class ObjectAction<T> : ObjectAction
    where T : IDocumentObject
  {
    /// <summary>
    /// Create a new action that performs a change on an <see cref="IDocumentObject"/>.
    /// </summary>
    /// <param name="instanceId">Runtime identifier of the object that is being changed.</param>
    /// <param name="response">Side-effects caused by the change.</param>
    protected ObjectAction(Guid instanceId, Effects response)
      : base(instanceId, response)
    {

    }

    /// <summary>
    /// Read a previously serialized action.
    /// </summary>
    /// <param name="reader">A reader that can deserialize this action.</param>
    protected ObjectAction(IReader reader)
      : base(reader)
    {

    }


    /// <summary>
    /// Override this method to query the current state of the document,
    /// relative to this action.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected sealed override void PrepareUndoInternal(Document doc, IDocumentObject obj)
    {
      // An object with the recorded id but of another type throws WrongObject instead of being
      // cast.
      if (obj is T t)
        PrepareUndoInternalT(doc, t);
      else
        throw UndoException.WrongObject;
    }

    /// <summary>
    /// Override this method to query the current state of the document,
    /// relative to this action.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected virtual void PrepareUndoInternalT(Document doc, T obj)
    { }


    /// <summary>
    /// Modifies the document to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected sealed override void PerformUndoInternal(Document doc, IDocumentObject obj)
    {
      // Same type check as prepare; the base class has already thrown if the object is missing.
      if (obj is T t)
        PerformUndoInternalT(doc, t);
      else
        throw UndoException.WrongObject;
    }

    /// <summary>
    /// Modifies the document to restore its state from before the command started.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected abstract void PerformUndoInternalT(Document doc, T obj);


    /// <summary>
    /// Override this method to query the current state of the document,
    /// relative to this action.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected sealed override void PrepareRedoInternal(Document doc, IDocumentObject obj)
    {
      if (obj is T t)
        PrepareRedoInternalT(doc, t);
      else
        throw UndoException.WrongObject;
    }

    /// <summary>
    /// Override this method to query the current state of the document,
    /// relative to this action.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected virtual void PrepareRedoInternalT(Document doc, T obj)
    { }


    /// <summary>
    /// Modifies the document to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected sealed override void PerformRedoInternal(Document doc, IDocumentObject obj)
    {
      // Redo applies the same type check, so a replaced object of another type fails in both
      // directions.
      if (obj is T t)
        PerformRedoInternalT(doc, t);
      else
        throw UndoException.WrongObject;
    }

    /// <summary>
    /// Modifies the document to restore its state after the command has ended.
    /// This redoes an undone command.
    /// </summary>
    /// <param name="doc">Active document.</param>
    protected abstract void PerformRedoInternalT(Document doc, T obj);
  }
}
