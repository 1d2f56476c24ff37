/*
 * Forms the root "Topics" row, which groups topics into category rows sorted by name. Add hands a
 * topic to the group whose text equals its category. Otherwise it creates a group and keeps that
 * group only when it accepts the topic. Remove asks each group in turn and drops a group once no
 * topics remain in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentationPlatform;
using Eto.Drawing;

namespace Grasshopper.Documentation
{
  sealed class TopicTopItem : TocItem
  {
    private readonly List<TopicGroupItem> _nodes = new List<TopicGroupItem>();

    public TopicTopItem() : base(0, TallItem, "Topics", OpenColor.Pink9, null)
    {
    }

    protected override IEnumerable<TocItem> ChildItems => _nodes;

    public override TocItem Add(Content content)
    {
      if (content is Topic top)
      {
        foreach (var group in _nodes)
        {
          if (string.Equals(group.Text, top.Category, StringComparison.InvariantCulture))
            return group.Add(content);
        }

        var item = new TopicGroupItem(top.Category);
        var node = item.Add(content);
        if (node != null)
        {
          _nodes.Add(item);

          _nodes.Sort((a, b) => Sort(a, b));

          return node;
        }
      }

      return null;
    }

    public override TocItem Remove(ContentIdentifier id)
    {
      for (int i = 0; i < _nodes.Count; i++)
      {
        var item = _nodes[i].Remove(id);
        if (item != null)
        {
          // AllItems counts the group itself, so a count of 1 means it is empty. For example, a
          // group with one topic counts 1 after that topic is removed, and the group is then
          // deleted.
          if (_nodes[i].AllItems.Count() <= 1)
            _nodes.RemoveAt(i);

          return item;
        }
      }

      return null;
    }
  }
}
