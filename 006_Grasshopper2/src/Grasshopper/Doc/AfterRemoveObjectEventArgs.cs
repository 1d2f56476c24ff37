/*
 * Carries a non-null document object together with the non-null document it was removed from, for
 * handlers that run after the removal.
 */
using System;

namespace Grasshopper.Doc
{
  public class AfterRemoveObjectEventArgs : EventArgs
  {
    private readonly Document _document;

    public AfterRemoveObjectEventArgs(IDocumentObject @object, Document document)
    {
      if (@object is null)
        throw new ArgumentNullException(nameof(@object));
      if (document is null)
        throw new ArgumentNullException(nameof(document));

      Object = @object;
      _document = document;
    }

    public IDocumentObject Object { get; }

    public Document Document => _document;
  }
}
