/*
 * Carries the object about to be added and its document, and lets any handler veto the add by
 * calling Cancel. Once set, the flag cannot be cleared.
 */
using System;

namespace Grasshopper.Doc
{
  public class BeforeAddObjectEventArgs : EventArgs
  {
    private readonly Document _document;
    private bool _cancel;

    public BeforeAddObjectEventArgs(IDocumentObject @object, Document document)
    {
      if (@object is null)
        throw new ArgumentNullException(nameof(@object));
      if (document is null)
        throw new ArgumentNullException(nameof(document));

      Object = @object;
      _document = document;
      _cancel = false;
    }

    public IDocumentObject Object { get; }

    public Document Document => _document;

    public void Cancel()
    {
      _cancel = true;
    }

    public bool Cancelled => _cancel;
  }
}
