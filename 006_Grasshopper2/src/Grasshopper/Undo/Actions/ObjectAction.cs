/*
 * Finds the target object by its stored instance id and passes it to hooks that subclasses
 * override. Each of the four sealed Document-only overrides looks the object up in doc.Objects and
 * throws UndoException.MissingObject if it is absent. It then calls the matching two-argument
 * overload. The two perform variants also run AutoResponse afterwards, so subclasses only change
 * the object and the Response flags decide which expirations follow. Id is serialised as a 128-bit
 * Guid named "Id", after the base action data.
 */
using System;

using GrasshopperIO;

using Rhino.Geometry;
using Rhino.Display;

using Grasshopper;
using Grasshopper.Doc;
using Grasshopper.Doc.Events;
using Grasshopper.UI;
using Grasshopper.UI.Icon;

namespace Grasshopper.Undo.Actions
{
  /// <summary>
  /// Base class of undo operations that operate on an individual
  /// document object.
  /// </summary>
  public abstract class ObjectAction : Action
  {
    /// <summary>
    /// Constructs a new empty undo action to operate on an object.
    /// </summary>
    /// <param name="instanceId">Target instance identifier.</param>
    /// <param name="response">Action to take after undo or redo event.</param>
    protected ObjectAction(Guid instanceId,
      Effects response) : base(response)
    {
      Id = instanceId;
    }
    protected ObjectAction(IReader reader) : base(reader)
    {
      // Read straight after base(reader), in the same order that Store writes it after base.Store;
      // changing either order breaks reading stored actions.
      Id = reader.Guid128(nameof(Id));
    }
    public override void Store(IWriter writer)
    {
      base.Store(writer);
      writer.Guid128(nameof(Id), Id);
    }

    public Guid Id { get; }

    /// <summary>
    /// Each flag is tested on its own, so combined flags trigger every matching reaction. For
    /// example, ExpireSolution | ExpirePreview both expires the object and raises a preview change.
    /// The prepare steps do not call this.
    /// </summary>
    private void AutoResponse(IDocumentObject obj)
    {
      if (Response.HasFlag(Effects.ExpireSolution)) obj.Expire();
      if (Response.HasFlag(Effects.ExpireLayout))
      {
        obj.OnDisplayChanged();
        // Attributes can be null here; the null-conditional then skips invalidation, but the
        // display change is still raised.
        obj.Attributes?.Invalidate();
      }
      if (Response.HasFlag(Effects.ExpirePreview)) obj.OnPreviewChanged();
    }

    protected sealed override void PrepareUndoInternal(
      Document doc)
    {
      var obj = doc.Objects.Find(Id);
      if (obj == null) throw UndoException.MissingObject;
      PrepareUndoInternal(doc, obj);
    }
    protected virtual void PrepareUndoInternal(
      Document doc, IDocumentObject obj) { }

    protected abstract void PerformUndoInternal(
      Document doc, IDocumentObject obj);
    protected sealed override void PerformUndoInternal(
      Document doc)
    {
      var obj = doc.Objects.Find(Id);
      if (obj == null) throw UndoException.MissingObject;
      PerformUndoInternal(doc, obj);
      // Runs after the subclass has modified the object, so expiry and redraws see the restored
      // state.
      AutoResponse(obj);
    }

    protected sealed override void PrepareRedoInternal(
      Document doc)
    {
      var obj = doc.Objects.Find(Id);
      if (obj == null) throw UndoException.MissingObject;
      PrepareRedoInternal(doc, obj);
    }
    protected virtual void PrepareRedoInternal(
      Document doc, IDocumentObject obj) { }

    protected abstract void PerformRedoInternal(
      Document doc, IDocumentObject obj);
    protected sealed override void PerformRedoInternal(
      Document doc)
    {
      var obj = doc.Objects.Find(Id);
      if (obj == null) throw UndoException.MissingObject;
      PerformRedoInternal(doc, obj);
      AutoResponse(obj);
    }
  }
}
