using System;

using DocumentationPlatform;

namespace Grasshopper.Documentation
{
    /// <summary>
    /// This object holds information about the replacement of one Content object with another.
    /// This object will be sent by the corresponding event manager.
    /// </summary>
    public sealed class ContentSwapEventArgs : EventArgs
    {
        public ContentSwapEventArgs(ContentIdentifier id, Content oldContent, Content newContent)
        {
            Id = id;
            OldContent = oldContent;
            NewContent = newContent;

            // Passing the same instance twice is rejected, since a swap to itself is not a change;
            // the check runs after the fields are assigned.
            if (ReferenceEquals(oldContent, newContent))
                throw new ArgumentException("Old and new content must be different.");
        }

        public ContentIdentifier Id { get; }
        public Content OldContent { get; }
        public Content NewContent { get; }
    }
}
