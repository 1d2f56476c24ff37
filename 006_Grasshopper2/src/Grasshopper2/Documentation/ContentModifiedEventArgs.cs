using System;

namespace Grasshopper2.Documentation
{
  /// <summary>
  /// Event args that carry content changes.
  /// </summary>
  public sealed class ContentModifiedEventArgs : EventArgs
  {
    /// <summary>
    /// Create new event args.
    /// </summary>
    /// <param name="id">Content Id.</param>
    /// <param name="content">Content change.</param>
    public ContentModifiedEventArgs(DocumentationPlatform.ContentId id, DocumentationPlatform.Content content)
    {
      // Neither argument is checked; null is stored as given.
      Id = id;
      Content = content;
    }

    /// <summary>
    /// Obtains the content Id.
    /// </summary>
    public DocumentationPlatform.ContentId Id { get; }
    
    /// <summary>
    /// Obtains the modified content.
    /// </summary>
    public DocumentationPlatform.Content Content { get; }
  }
}
