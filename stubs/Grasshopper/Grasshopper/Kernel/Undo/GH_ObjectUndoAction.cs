// Stand-in for the older node editor's SDK: an undo step on one object of a document, found by its instance id.
// Undo and redo belong to the editor's window (not in the stand-in), which calls Object_Undo and Object_Redo.
using System;

namespace Grasshopper.Kernel.Undo
{
  public abstract class GH_ObjectUndoAction : IGH_UndoAction
  {
    protected GH_ObjectUndoAction(Guid objectId)
    {
      ObjectId = objectId;
    }

    /// <summary>The instance id of the object the step changes.</summary>
    public Guid ObjectId { get; }

    public virtual bool ExpiresSolution => false;

    protected abstract void Object_Undo(GH_Document doc, IGH_DocumentObject obj);
    protected abstract void Object_Redo(GH_Document doc, IGH_DocumentObject obj);
  }
}
