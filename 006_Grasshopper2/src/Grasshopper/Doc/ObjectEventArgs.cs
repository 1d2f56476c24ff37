using System;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Contains document object-based event arguments.
  /// </summary>
  public class ObjectEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ObjectEventArgs"/> class.
    /// </summary>
    /// <param name="object"><see cref="IDocumentObject"/> the event refers to.</param>
    /// <exception cref="ArgumentNullException">object</exception>
    public ObjectEventArgs(IDocumentObject @object)
    {
      Object = @object ?? throw new ArgumentNullException(nameof(@object));
    }

    /// <summary>
    /// <see cref="IDocumentObject"/> this event refers to.
    /// </summary>
    public IDocumentObject Object { get; }
  }
}
