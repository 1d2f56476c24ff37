/*
 * Carries a document's state before and after a state change.
 */
namespace Grasshopper.Doc
{
  public class DocumentStateEventArgs : DocumentEventArgs<DocumentState>
  {
    public DocumentStateEventArgs(Document document, DocumentState before, DocumentState after) : base(document, before, after) { }
  }
}
