namespace Grasshopper2.Doc;

/// <inheritdoc/>
public class DocumentStateEventArgs : DocumentEventArgs<DocumentState>
{
  /// <inheritdoc/>
  public DocumentStateEventArgs(Document? document, DocumentState before, DocumentState after)
  : base(document, before, after)
  {
  }
}
