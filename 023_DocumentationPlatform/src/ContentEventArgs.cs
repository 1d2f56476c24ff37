namespace DocumentationPlatform;

/// <summary>
/// Event arguments that carry a content identifier.
/// </summary>
public sealed class ContentEventArgs: EventArgs
{
     /// <summary>
     /// Initializes a new instance of the <see cref="ContentEventArgs"/> class.
     /// </summary>
     /// <param name="id">The identifier of the content.</param>
     public ContentEventArgs(ContentId id)
     {
          // A plain value holder. The ContentId is copied in as a struct.
          Id = id;
     }

     /// <summary>
     /// Gets the identifier of the content.
     /// </summary>
     public ContentId Id { get; }
}
