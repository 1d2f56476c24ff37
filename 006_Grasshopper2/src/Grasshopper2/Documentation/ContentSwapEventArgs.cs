using System;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// Event args that carry content swaps.
  /// </summary>
  public sealed class ContentSwapEventArgs : EventArgs
  {
    /// <summary>
    /// Create new event args.
    /// </summary>
    /// <param name="id">Content Id.</param>
    /// <param name="oldContent">Content change.</param>
    /// <param name="newContent">New content.</param>
    public ContentSwapEventArgs(DocumentationPlatform.ContentId id, DocumentationPlatform.Content oldContent, DocumentationPlatform.Content newContent)
    {
      // Properties are set before the check, but a throwing constructor returns no object, so this
      // order has no visible effect.
      Id = id;
      OldContent = oldContent;
      NewContent = newContent;

      // Reference identity only: two distinct but equal content objects are accepted, and two
      // nulls are rejected.
      if (ReferenceEquals(oldContent, newContent))
        throw new ArgumentException("Old and new content must be different.");
    }

    /// <summary>
    /// Obtains the content Id.
    /// </summary>
    public DocumentationPlatform.ContentId Id { get; }

    /// <summary>
    /// Obtains the old content.
    /// </summary>
    public DocumentationPlatform.Content OldContent { get; }
    
    /// <summary>
    /// Obtains the new content.
    /// </summary>
    public DocumentationPlatform.Content NewContent { get; }
  }
}
