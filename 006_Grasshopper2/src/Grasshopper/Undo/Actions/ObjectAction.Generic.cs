using System;
using System.Linq;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Display;

using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Base class for undo operations that operate on document objects
  /// of a specific type.
  /// </summary>
  /// <typeparam name="T">Target object type.</typeparam>
  public abstract class ObjectAction<T> : ObjectAction
    where T : IDocumentObject
  {
    /// <summary>
    /// Constructs a new empty undo action to operate on an object.
    /// </summary>
    /// <param name="instanceId">Target instance identifier.</param>
    protected ObjectAction(Guid instanceId, Effects response)
      : base(instanceId, response)
    { }
    /// <summary>
    /// Constructs an existing action from an IO reader.
    /// </summary>
    /// <param name="reader">IO reader instance.</param>
    protected ObjectAction(IReader reader) : base(reader) { }

    /// <summary>
    /// Narrows the object to T; an object of another type throws WrongObject instead of being
    /// ignored.
    /// </summary>
    protected sealed override void PrepareUndoInternal(
      Document doc, IDocumentObject obj)
    {
      if (obj is T t) PrepareUndoInternalT(doc, t);
      else throw UndoException.WrongObject;
    }
    protected virtual void PrepareUndoInternalT(
      Document doc, T obj) { }

    protected sealed override void PerformUndoInternal(
      Document doc, IDocumentObject obj)
    {
      if (obj is T t) PerformUndoInternalT(doc, t);
      else throw UndoException.WrongObject;
    }
    /// <summary>
    /// Subclasses implement only the typed undo and redo; the untyped overrides are sealed.
    /// </summary>
    protected abstract void PerformUndoInternalT(
      Document doc, T obj);

    protected sealed override void PrepareRedoInternal(
      Document doc, IDocumentObject obj)
    {
      if (obj is T t) PrepareRedoInternalT(doc, t);
      else throw UndoException.WrongObject;
    }
    protected virtual void PrepareRedoInternalT(
      Document doc, T obj) { }

    protected sealed override void PerformRedoInternal(
      Document doc, IDocumentObject obj)
    {
      if (obj is T t) PerformRedoInternalT(doc, t);
      else throw UndoException.WrongObject;
    }
    protected abstract void PerformRedoInternalT(
      Document doc, T obj);
  }
}
