/*
 * Event arguments raised before an object is added to or removed from a document. Each carries the
 * object and its document, and both must be non-null or the constructor throws. Each also carries
 * a cancel flag that starts false, which handlers set through Cancel.
 */
using System;

#nullable enable

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Gathers information about a BeforeAdd event, including the target document.
  /// </summary>
  public class BeforeAddObjectEventArgs : EventArgs
  {
    readonly Document _document;
    public BeforeAddObjectEventArgs(IDocumentObject @object, Document document)
    {
      if (@object is null) throw new ArgumentNullException(nameof(@object));
      if (document is null) throw new ArgumentNullException(nameof(document));
      Object = @object;
      _document = document;
      _cancel = false;
    }

    public IDocumentObject Object { get; }
    public Document Document => _document;
    
    /// <summary>
    /// This flag can only go from false to true. Once any handler calls Cancel, Cancelled stays
    /// true for this instance, because nothing ever resets it.
    /// </summary>
    bool _cancel;
    public void Cancel() => _cancel = true;
    public bool Cancelled => _cancel;
  }

  /// <summary>
  /// Gathers information about a BeforeRemove event, including the source document.
  /// </summary>
  public class BeforeRemoveObjectEventArgs : EventArgs
  {
    readonly Document _document;
    public BeforeRemoveObjectEventArgs(IDocumentObject @object, Document document)
    {
      if (@object is null) throw new ArgumentNullException(nameof(@object));
      if (document is null) throw new ArgumentNullException(nameof(document));

      Object = @object;
      _document = document;
      _cancel = false;
    }

    public IDocumentObject Object { get; }
    public Document Document => _document;
    
    bool _cancel;
    public void Cancel() => _cancel = true;
    public bool Cancelled => _cancel;
  }
}
