/*
 * Represents a selectable leaf for one topic, since its depth is -2. Add swaps in new content only
 * when the incoming topic has exactly the same title.
 */
using DocumentationPlatform;
using Eto.Drawing;

namespace Grasshopper.Documentation
{
  sealed class TopicItem : TocItem
  {
    public TopicItem(Topic topic) : base(-2, ThinItem, topic.Title, OpenColor.Pink5, null)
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
