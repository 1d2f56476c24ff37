using System;

namespace Grasshopper.Doc
{
  /// <summary>
  /// Represents event data for <see cref="IDocumentObject.NewInstanceGuid"/> events.
  /// </summary>
  public class ObjectGuidEventArgs : EventArgs
  {
    /// <summary>
    /// Replacement GUID.
    /// </summary>
    private readonly Guid _newId;

    /// <summary>
    /// Creates a new instance of a document object event arguments class.
    /// </summary>
    /// <param name="object">Object and its children that have had their GUIDs replaced.</param>
    /// <param name="oldId">Old GUID value (being replaced).</param>
    /// <param name="newId">New GUID value (replacing old one).</param>
    /// <exception cref="ArgumentNullException">object</exception>
    public ObjectGuidEventArgs(IDocumentObject @object, Guid oldId, Guid newId)
    {
      if (@object is null) { throw new ArgumentNullException(nameof(@object)); }

      Object = @object;
      OldId = oldId;
      _newId = newId;
    }

    /// <summary>
    /// Object and its children that have had their GUIDs replaced.
    /// </summary>
    public IDocumentObject Object { get; }

    /// <summary>
    /// Old GUID value (being replaced).
    /// </summary>
    public Guid OldId { get; }

    /// <summary>
    /// New GUID value (replacing old one).
    /// </summary>
    public Guid NewId => _newId;
  }
}
