/*
 * Builds the Topics branch: TopicTopItem files incoming Topic content under one TopicGroupItem per
 * Category, and each group holds one TopicItem leaf per Title, with both lists kept sorted by
 * Sort. Add returns the leaf that now holds the content, or null for non-Topic content. Remove
 * returns the removed leaf and drops a group once it is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DocumentationPlatform;

using Grasshopper2.Eto.Drawing;
using Grasshopper2.UI.Icon;

namespace Grasshopper2.Documentation
{
    /// <summary>
    /// A bar within the documentation TOC hierarchy.
    /// </summary>
    sealed class TopicTopItem : TocItem
    {
        readonly List<TopicGroupItem> _nodes = new();

        public TopicTopItem()
        : base(
            depth: 0,
            TallItem,
            "Topics",
            OpenColor.Pink9,
            icon: null)
        {
            // Starts expanded, so the groups show without a click.
            Expanded = true;
        }

        protected override IEnumerable<TocItem> ChildItems => _nodes;

        public override TocItem Add(Content content)
        {
            if (content is Topic topic)
            {
                foreach (var node in _nodes)
                {
                    // Category matching is case-sensitive while sorting ignores case, so
                    // "Geometry" and "geometry" form two groups that sort next to each other.
                    if (string.Equals(node.Text, topic.Category, StringComparison.InvariantCulture))
                        return node.Add(content);
                }

                var group = new TopicGroupItem(topic.Category);
                var added = group.Add(content);
                // The new group is kept only after it has accepted the content, so no empty group
                // is added.
                if (added is not null)
                {
                    _nodes.Add(group);
                    _nodes.Sort((a, b) => Sort(a, b));
                    return added;
                }
            }

            return null;
        }

        public override TocItem Remove(ContentId id)
        {
            for (var i = 0; i < _nodes.Count; i++)
            {
                var removed = _nodes[i].Remove(id);
                if (removed is not null)
                {
                    // Only the first group holding the id changes, and that group is dropped once
                    // emptied.
                    if (!_nodes[i].Children.Any())
                        _nodes.RemoveAt(i);
                    return removed;
                }
            }

            return null;
        }
    }


    sealed class TopicGroupItem : TocItem
    {
        readonly List<TopicItem> _nodes = new();

        public TopicGroupItem(string group)
        : base(
            depth: 1,
            ThinItem,
            group,
            OpenColor.Pink7,
            icon: null)
        {
        }

        protected override IEnumerable<TocItem> ChildItems => _nodes;

        public override TocItem Add(Content content)
        {
            if (content is Topic topic)
            {
                foreach (var node in _nodes)
                {
                    // Title is matched ordinally; an existing leaf swaps in the new content
                    // instead of a duplicate row being added.
                    if (node.Text == topic.Title)
                        return node.Add(content);
                }

                var item = new TopicItem(topic);
                _nodes.Add(item);
                _nodes.Sort((a, b) => Sort(a, b));
                return item;
            }

            return null;
        }

        public override TocItem Remove(ContentId id)
        {
            for (var i = 0; i < _nodes.Count; i++)
            {
                // Matches by the leaf's Content only, since leaves have no children to search.
                if (id.Matches(_nodes[i].Content))
                {
                    var item = _nodes[i];
                    _nodes.RemoveAt(i);
                    return item;
                }
            }

            return null;
        }
    }
}
