/*
 * Carries a non-null document object together with the non-null document it was added to, for
 * handlers that run after the add.
 */
using System;

namespace Grasshopper.Doc
{
  public class AfterAddObjectEventArgs : EventArgs
  {
    private readonly Document _document;

    public AfterAddObjectEventArgs(IDocumentObject @object, Document document)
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
