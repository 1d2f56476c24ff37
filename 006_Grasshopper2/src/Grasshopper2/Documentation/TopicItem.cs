/*
 * Leaf row holding one Topic: depth -2 makes it a selectable, non-expandable row at indent 2, and
 * Add replaces its content only when the new topic's title matches exactly.
 */
using Grasshopper2.Eto.Drawing;

using DocumentationPlatform;

namespace Grasshopper2.Documentation
{
    sealed class TopicItem : TocItem
    {
        public TopicItem(Topic topic)
        : base(
            depth: -2,
            ThinItem,
            topic.Title,
            OpenColor.Pink5,
            icon: null)
        {
            Content = topic;
        }

        public override TocItem Add(Content content)
        {
            if (content is Topic topic && string.Equals(topic.Title, Text))
            {
                Content = content;
                return this;
            }
            return null;
        }
    }
}
