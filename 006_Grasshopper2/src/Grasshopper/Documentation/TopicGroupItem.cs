/*
 * Forms the middle level of the topic tree: an expandable category row at depth 1 that holds topic
 * leaves sorted by title. Add merges a topic into an existing leaf with the same title, or
 * otherwise inserts a new leaf and re-sorts the list. Remove deletes the first leaf whose content
 * matches and returns it, or returns null.
 */
using System;
using System.Collections.Generic;
using DocumentationPlatform;
using Eto.Drawing;

namespace Grasshopper.Documentation
{
  sealed class TopicGroupItem : TocItem
  {
    private readonly List<TopicItem> _nodes = new List<TopicItem>();

    public TopicGroupItem(string group) : base(1, ThinItem, group, OpenColor.Pink7, null)
    {
    }

    protected override IEnumerable<TocItem> ChildItems => _nodes;
    
    public override TocItem Add(Content content)
    {
      if (content is Topic topic)
      {
        foreach (var item in _nodes)
        {
          // Titles are compared exactly here while sorting ignores case, so titles that differ
          // only in case become separate leaves.
          if (item.Text == topic.Title)
            return item.Add(content);
        }

        var node = new TopicItem(topic);
        _nodes.Add(node);

        _nodes.Sort((a, b) => Sort(a, b));

        return node;
      }

      return null;
    }

    public override TocItem Remove(ContentIdentifier id)
    {
      for (int i = 0; i < _nodes.Count; i++)
      {
        if (id.Matches(_nodes[i].Content))
        {
          var node = _nodes[i];
          _nodes.RemoveAt(i);
          return node;
        }
      }

      return null;
    }
  }
}
