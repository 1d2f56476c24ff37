using Grasshopper2.UI;
using System;
using Grasshopper2.Doc;

namespace Grasshopper2.Doc
{
  /// <summary>
  /// Carries the document plus a before and after value of type T for a change event; the document
  /// must not be null.
  /// </summary>
  public abstract class DocumentEventArgs<T> : EventArgs
  {
    protected readonly T _before;
    protected readonly T _after;

    protected DocumentEventArgs(Document document, T before, T after)
    {
      if (document == null) { throw new ArgumentNullException(nameof(document)); }
      Document = document; _before = before; _after = after;
    }

    /// <summary>
    /// <see cref="Document"/> being edited and raising the event.
    /// </summary>
    public Document Document { get; }

    /// <summary>
    /// Value before it was changed.
    /// </summary>
    public T Oldstate => _before;

    /// <summary>
    /// Value after it was changed.
    /// </summary>
    public T NewState => _after;
  }
}
