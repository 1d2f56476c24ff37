/*
 * Holds the undo history; recording, undoing or redoing any step marks the document modified.
 */
using Grasshopper2.Undo;

namespace Grasshopper2.Doc;

public partial class Document
{
  public History Undo { get; }

  private void RegisterUndoHistoryEvents()
  {
    Undo.Modified += (_, _) => { Modify(); };
    Undo.Undone += (_, _) => { Modify(); };
    Undo.Redone += (_, _) => { Modify(); };
  }
}
