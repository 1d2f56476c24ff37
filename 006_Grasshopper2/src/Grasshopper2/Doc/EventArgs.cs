using GrasshopperIO;
using System;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// This class stores information about a document object that has just been added to the document.
  /// </summary>
  public class AfterAddObjectEventArgs : EventArgs
  {
    private readonly Document _document;
    /// <summary>
    /// Initializes a new instance of the <see cref="AfterAddObjectEventArgs"/> class.
    /// </summary>
    /// <param name="object">The added object.</param>
    /// <param name="document">The affected document.</param>
    public AfterAddObjectEventArgs(IDocumentObject @object, Document document)
    {
      // Both arguments are required, so handlers can use Object and Document without checking for
      // null.
      if (@object is null)
        throw new ArgumentNullException(nameof(@object));

      if (document is null)
        throw new ArgumentNullException(nameof(document));

      Object = @object;
      _document = document;
    }

    /// <summary>
    /// Object that was just added to the document.
    /// </summary>
    public IDocumentObject Object { get; }

    /// <summary>
    /// Graph that this addition was done.
    /// </summary>
    public Document Document
    {
      get { return _document; }
    }
  }

  /// <summary>
  /// This class stores information about a document object that has just been removed from the document.
  /// </summary>
  public class AfterRemoveObjectEventArgs : EventArgs
  {
    private readonly Document _document;
    /// <summary>
    /// Initializes a new instance of the <see cref="AfterRemoveObjectEventArgs"/> class.
    /// </summary>
    /// <param name="object">The removed object.</param>
    /// <param name="document">The affected document.</param>
    public AfterRemoveObjectEventArgs(IDocumentObject @object, Document document)
    {
      // Both arguments are required, so handlers can use Object and Document without checking for
      // null.
      if (@object is null)
        throw new ArgumentNullException(nameof(@object));

      if (document is null)
        throw new ArgumentNullException(nameof(document));

      Object = @object;
      _document = document;
    }

    /// <summary>
    /// Object that was just removed from the document.
    /// </summary>
    public IDocumentObject Object { get; }

    /// <summary>
    /// Graph that this removal happened.
    /// </summary>
    public Document Document
    {
      get { return _document; }
    }
  }
}
