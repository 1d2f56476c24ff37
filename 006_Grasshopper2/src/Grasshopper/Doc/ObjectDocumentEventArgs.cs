using System;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents event data for <see cref="IDocumentObject.DocumentChanged"/> events.
  /// </summary>
  public class ObjectDocumentEventArgs : EventArgs
  {
    /// <summary>
    /// New document for the object.
    /// </summary>
    private readonly Document _newDocument;

    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectDocumentEventArgs"/> class.
    /// </summary>
    /// <param name="object">Object and associated series that changed document.</param>
    /// <param name="oldDocument">Document that object used to belong to (may be null).</param>
    /// <param name="newDocument">New document that object belongs to now (may be null).</param>
    /// <exception cref="ArgumentNullException">object</exception>
    public ObjectDocumentEventArgs(IDocumentObject @object, Document oldDocument, Document newDocument)
    {
      if (@object is null) { throw new ArgumentNullException(nameof(@object)); }

      Object = @object;
      OldDocument = oldDocument;
      _newDocument = newDocument;
    }

    /// <summary>
    /// Object and associated series that changed document.
    /// </summary>
    public IDocumentObject Object { get; }

    /// <summary>
    /// Document that object used to belong to (may be null).
    /// </summary>
    public Document OldDocument { get; }

    /// <summary>
    /// New document that object belongs to now (may be null).
    /// </summary>
    public Document NewDocument => _newDocument;
  }
}
