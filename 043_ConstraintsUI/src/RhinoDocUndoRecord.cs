using Rhino;

namespace ConstraintsUI
{
  /// <summary>
  /// Groups the document changes made while it is alive into one undo step named by the
  /// description: the record begins on construction and ends on Dispose.
  /// </summary>
  sealed class RhinoDocUndoRecord : System.IDisposable
  {
    readonly RhinoDoc doc;
    readonly uint undoRecord;

    public RhinoDocUndoRecord(RhinoDoc doc, string description)
    {
      this.doc = doc;
      undoRecord = doc.BeginUndoRecord(description);
    }

    public void Dispose()
    {
      // A record opened inside another one gets serial number 0 and is part of the outer step.
      if (undoRecord != 0)
        doc.EndUndoRecord(undoRecord);
    }
  }
}
